/*
 * Amounts of the three dragon resources, Jade, Ruby and Opal, with factory helpers and arithmetic.
 * Add, Substract and Scale change this instance and return it for chaining, so the shared Zero and
 * MaxValue instances must be cloned before any of them is applied.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Dragon
{
    public class DragonResources
    {
        [Json.JsonAttribute("j")]
        public double Jade;
        [Json.JsonAttribute("r")]
        public double Ruby;
        [Json.JsonAttribute("o")]
        public double Opal;

        public DragonResources()
        {
        }

        public DragonResources(double jade, double ruby, double opal)
        {
            Jade = jade;
            Ruby = ruby;
            Opal = opal;
        }

        public static readonly DragonResources Zero = new DragonResources();
        public static readonly DragonResources MaxValue = new DragonResources(double.MaxValue, double.MaxValue, double.MaxValue);
        public static DragonResources FromJade(double jade) { return new DragonResources(jade, 0, 0); }
        public static DragonResources FromRuby(double ruby) { return new DragonResources(0, ruby, 0); }
        public static DragonResources FromOpal(double opal) { return new DragonResources(0, 0, opal); }
        public static DragonResources FromJro(double jade, double ruby, double opal) { return new DragonResources(jade, ruby, opal); }

        /// <summary>
        /// Builds a value holding amount in the one named resource only; any other type id throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static DragonResources FromType(DragonResourceTypeId typeId, double amount)
        {
            switch (typeId)
            {
                case DragonResourceTypeId.Jade: return FromJade(amount);
                case DragonResourceTypeId.Ruby: return FromRuby(amount);
                case DragonResourceTypeId.Opal: return FromOpal(amount);
                default:
                    throw new ArgumentOutOfRangeException("typeId");
            }
        }

        /// <summary>
        /// Picks the first positive amount in Jade, Ruby, Opal order: (0, 5, 3) gives Ruby. If
        /// every amount is zero or negative, it throws.
        /// </summary>
        public DragonResourceTypeId ToDragonResourcesType()
        {
            if (Jade > 0) return DragonResourceTypeId.Jade;
            if (Ruby > 0) return DragonResourceTypeId.Ruby;
            if (Opal > 0) return DragonResourceTypeId.Opal;
            throw new ArgumentOutOfRangeException("typeId");
        }

        public DragonResources Clone()
        {
            return new DragonResources(Jade, Ruby, Opal);
        }

        public override string ToString()
        {
            return string.Format("[ J {0}, R {1}, O {2} ]", Jade, Ruby, Opal);
        }

        public DragonResources Add(DragonResources r)
        {
            return Change(r, 1);
        }

        public DragonResources Substract(DragonResources r)
        {
            return Change(r, -1);
        }

        /// <summary>
        /// sign is 1 or -1; each component of r is added or subtracted in place.
        /// </summary>
        private DragonResources Change(DragonResources r, int sign)
        {
            Jade += sign * r.Jade;
            Ruby += sign * r.Ruby;
            Opal += sign * r.Opal;
            return this;
        }

        public DragonResources Scale(double coef)
        {
            Jade *= coef;
            Ruby *= coef;
            Opal *= coef;
            return this;
        }

        /// <summary>
        /// Any component of r that is zero or less is ignored: (10, 0, 0) can subtract (5, -2, 0)
        /// but not (5, 1, 0).
        /// </summary>
        public bool CanSubstract(DragonResources r)
        {
            return (r.Jade <= 0 || Jade >= r.Jade)
                && (r.Ruby <= 0 || Ruby >= r.Ruby)
                && (r.Opal <= 0 || Opal >= r.Opal);
        }

        public bool IsNegative()
        {
            return Jade < 0 || Ruby < 0 || Opal < 0;
        }

        /// <summary>
        /// Returns the first positive amount, in the same order as ToDragonResourcesType, or 0
        /// instead of throwing; (0, 5, 3) gives 5.
        /// </summary>
        public double GetAny()
        {
            return Jade > 0 ? Jade : Ruby > 0 ? Ruby : Opal > 0 ? Opal : 0;
        }
    }
}
