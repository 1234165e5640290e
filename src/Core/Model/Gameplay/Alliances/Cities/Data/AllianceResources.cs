/*
 * A pair of alliance currencies, cash and tech points, stored as doubles, with arithmetic and
 * value equality. Add, Scale and Substract change the instance in place, while Clone, Sign and
 * operator + return a new object. That difference matters whenever an instance is shared.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Data
{
    public class AllianceResources
    {
        [Json("c")]
        public double Cash;

        [Json("p")]
        public double TechPoints;

        public AllianceResources()
        {
        }

        public AllianceResources(double cash, double techPoints)
        {
            Cash = cash;
            TechPoints = techPoints;
        }

        public bool IsEmpty()
        {
            // Exact comparison with zero, so a tiny leftover such as 0.0001 counts as not empty.
            return Cash == 0 && TechPoints == 0;
        }

        public bool IsNegative()
        {
            return Cash < 0 || TechPoints < 0;
        }

        /// <summary>
        /// A null argument is ignored, unlike operator +, which reads both sides.
        /// </summary>
        public void Add(AllianceResources resourcesToAdd)
        {
            if (resourcesToAdd == null)
                return;

            Cash += resourcesToAdd.Cash;
            TechPoints += resourcesToAdd.TechPoints;
        }

        public AllianceResources Clone()
        {
            return new AllianceResources
            {
                Cash = Cash,
                TechPoints = TechPoints
            };
        }

        public void Scale(double coef)
        {
            // Each value is floored and cast to int. Example: Cash 10.7 with coef 0.5 gives
            // floor(5.35) = 5, and -2.5 floors to -3.
            Cash = (int)Math.Floor(Cash * coef);
            TechPoints = (int) Math.Floor(TechPoints*coef);
        }

        public AllianceResources Substract(AllianceResources r)
        {
            return Change(r, -1);
        }

        /// <summary>
        /// Mutates this object and returns it, so Substract's result is the same instance.
        /// </summary>
        private AllianceResources Change(AllianceResources r, int sign)
        {
            Cash += sign*r.Cash;
            TechPoints += sign * r.TechPoints;
            return this;
        }

        /// <summary>
        /// Returns a new object; Sign(-1) is how AllianceCityData turns a subtraction into a
        /// negative addition.
        /// </summary>
        public AllianceResources Sign(int sign)
        {
            var result = Clone();
            result.Cash = sign * Cash;
            result.TechPoints = sign * TechPoints;
            return result;
        }

        public static AllianceResources FromCash(double amount)
        {
            return new AllianceResources {Cash = amount};
        }

        public static AllianceResources FromTechPoints(double amount)
        {
            return new AllianceResources {TechPoints = amount};
        }

        /// <summary>
        /// Exact double equality on the same two fields that GetHashCode combines, so equal values
        /// hash alike.
        /// </summary>
        protected bool Equals(AllianceResources other)
        {
            return Cash.Equals(other.Cash) && TechPoints.Equals(other.TechPoints);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((AllianceResources)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Cash.GetHashCode() * 397) ^ TechPoints.GetHashCode();
            }
        }

        public static AllianceResources operator +(AllianceResources res1, AllianceResources res2)
        {
            return new AllianceResources
            {
                Cash = res1.Cash + res2.Cash,
                TechPoints = res1.TechPoints + res2.TechPoints
            };
        }

        public static bool operator ==(AllianceResources left, AllianceResources right)
        {
            // Resolves to the static object.Equals, so two nulls are equal and one null is
            // unequal, with no NullReferenceException.
            return Equals(left, right);
        }

        public static bool operator !=(AllianceResources left, AllianceResources right)
        {
            return !Equals(left, right);
        }
    }
}
