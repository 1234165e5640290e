/*
 * A mutable bundle of seven double resource amounts, read and written as JSON under one-letter
 * keys, with helpers for arithmetic, comparison, clamping, rounding, validity checks and text
 * formatting. Many methods change the object in place, and several of them return this so calls
 * chain. The static Substract, Scale, Accelerate and Round work on a Clone and leave their
 * argument untouched, and the operators build new objects. Single-field factories, FromType and
 * GetResourceTypeId map between a ResourceTypeId and one field, and IsInvalid combines the NaN,
 * size and sign checks.
 */
using System;
using System.Globalization;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Views.Base.Common.Misc;
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
    public class Resources
    {
        /// <summary>
        /// Used only by the two FromType methods to report an unknown type id.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Fills the six non-gold fields of HugeExceptGoldMoney.
        /// </summary>
        private const double Huge = 9e8;
        /// <summary>
        /// The IsHuge threshold. It sits above Huge, so HugeExceptGoldMoney's 9e8 fields pass it,
        /// but that bundle's double.MaxValue GoldMoney does not, which makes IsHuge true for it.
        /// </summary>
        private const double HugeImpl = 9.99999999e8;

		[JsonAttribute("g")]
        public double GoldMoney;

		[JsonAttribute("m")]
        public double Money;

		[JsonAttribute("u")]
        public double Uranium;

		[JsonAttribute("t")]
        public double Titanite;

		[JsonAttribute("c")]
        public double Biochips;

		[JsonAttribute("b")]
        public double BlackCrystals;

		[JsonAttribute("i")]
        public double ConstructionItems;

		public Resources() { }
		/// <summary>
		/// The last three amounts default to 0, so a four-argument call sets only gold, money,
		/// uranium and titanite.
		/// </summary>
		public Resources(double goldMoney, double money, double uranium, double titanite, double biochips = 0, double blackCrystals = 0, double constructionItems = 0)
        {
            GoldMoney = goldMoney;
            Money = money;
            Uranium = uranium;
            Titanite = titanite;
            Biochips = biochips;
            BlackCrystals = blackCrystals;
            ConstructionItems = constructionItems;
        }


        /// <summary>
        /// A single shared instance, unlike Empty. Add, Scale, Round and the other in-place methods
        /// would change it for every later reader, so Clone it before changing anything.
        /// </summary>
        public static readonly Resources HugeExceptGoldMoney = new Resources(double.MaxValue, Huge, Huge, Huge, Huge, Huge, Huge);

        /// <summary>
        /// A new all-zero instance on each read, so a caller may change it freely.
        /// </summary>
        public static Resources Empty
        {
            get { return new Resources(); }
        }

        /// <summary>
        /// Each FromX factory sets one field and leaves the other six at zero.
        /// </summary>
        public static Resources FromGoldMoney(double goldMoney)
        {
            return new Resources(goldMoney, 0, 0, 0, 0, 0, 0);
        }

        public static Resources FromMoney(double money)
        {
            return new Resources(0, money, 0, 0, 0, 0, 0);
        }

        public static Resources FromUranium(double uranium)
        {
            return new Resources(0, 0, uranium, 0, 0, 0, 0);
        }

        public static Resources FromTitanite(double titanite)
        {
            return new Resources(0, 0, 0, titanite, 0, 0, 0);
        }

        public static Resources FromBiochips(double biochips)
        {
            return new Resources(0, 0, 0, 0, biochips, 0, 0);
        }

        public static Resources FromBlackCrystals(double blackCrystals)
        {
            return new Resources(0, 0, 0, 0, 0, blackCrystals, 0);
        }

        public static Resources FromConstructionItems(double constructionItems)
        {
            return new Resources(0, 0, 0, 0, 0, 0, constructionItems);
        }

		/// <summary>
		/// Maps a type id to its single-field factory. For example, (Uranium, 50) gives Uranium 50
		/// and all else 0. An id outside the seven cases is logged and yields an all-zero bundle
		/// instead of throwing.
		/// </summary>
		public static Resources FromType( ResourceTypeId typeId, double amount ) 
        {
            switch (typeId)
            {
			case ResourceTypeId.GoldMoney:
				return FromGoldMoney( amount );
			case ResourceTypeId.Money:
              return FromMoney( amount );
			case ResourceTypeId.Uranium:
              return FromUranium( amount );
			case ResourceTypeId.Titanite:
              return FromTitanite( amount );
			case ResourceTypeId.Biochips:
				return FromBiochips( amount );
			case ResourceTypeId.BlackCrystals:
				return FromBlackCrystals( amount );
			case ResourceTypeId.ConstructionItems:
				return FromConstructionItems( amount );
            default:
                Log.ErrorFormat("Invalid typeId: {0}", typeId);
                return new Resources();
            }
		}

        /// <summary>
        /// Reads one field by type id. An unknown id is logged and returns 0, which the caller
        /// can't tell apart from a real zero amount.
        /// </summary>
        public double FromType (ResourceTypeId typeId)
        {
            switch (typeId)
            {
            case ResourceTypeId.Money:
                return Money;
            case ResourceTypeId.Uranium:
                return Uranium;
            case ResourceTypeId.Titanite:
                return Titanite;
            case ResourceTypeId.Biochips:
                return Biochips;
            case ResourceTypeId.GoldMoney:
                return GoldMoney;
            case ResourceTypeId.BlackCrystals:
                return BlackCrystals;
            case ResourceTypeId.ConstructionItems:
                return ConstructionItems;
            default:
                Log.ErrorFormat ("Invalid typeId: {0}", typeId);
                return 0;
            }
        }

        /// <summary>
        /// Returns the first positive field in the order gold, money, uranium, titanite, biochips,
        /// black crystals, construction items, so a bundle with both gold and money reports gold.
        /// With no positive field it returns the cast value -1, which matches none of the seven
        /// FromType cases. GetResourceTypeId uses another order and throws instead.
        /// </summary>
        public ResourceTypeId ToResourcesType()
        {
            if (GoldMoney > 0) return ResourceTypeId.GoldMoney;
            if (Money > 0) return ResourceTypeId.Money;
            if (Uranium > 0) return ResourceTypeId.Uranium;
            if (Titanite > 0) return ResourceTypeId.Titanite;
            if (Biochips > 0) return ResourceTypeId.Biochips;
            if (BlackCrystals > 0) return ResourceTypeId.BlackCrystals;
            if (ConstructionItems > 0) return ResourceTypeId.ConstructionItems;
            return (ResourceTypeId)(-1);
        }

        /// <summary>
        /// The argument order is titanite, uranium, money, the reverse of the constructor's. For
        /// example, FromTUM(1, 2, 3) gives Money 3, Uranium 2 and Titanite 1.
        /// </summary>
        public static Resources FromTUM(double titanite, double uranium,double money)
        {
            return new Resources(0,money,uranium,titanite,0,0,0);
        }

        /// <summary>
        /// The static helpers call this first so that they never change the instance passed in.
        /// </summary>
        public Resources Clone()
        {
            return new Resources(GoldMoney, Money, Uranium, Titanite, Biochips, BlackCrystals, ConstructionItems);
        }

        public override string ToString()
        {
            return String.Format ("[ G {0}, M {1}, U {2}, T {3}, B{4}, C {5}, I {6} ]", 
                                  GoldMoney, Money, Uranium, Titanite, Biochips, BlackCrystals, ConstructionItems);
        }

        /// <summary>
        /// Same labels as ToString, with each value abbreviated by ToShortValueStr.
        /// </summary>
        public string ToShortString()
        {
            return String.Format ("[ G {0}, M {1}, U {2}, T {3}, B {4}, C {5}, I {6} ]", ToShortValueStr (GoldMoney), ToShortValueStr (Money),
                ToShortValueStr (Uranium), ToShortValueStr (Titanite), ToShortValueStr (Biochips), ToShortValueStr (BlackCrystals), ToShortValueStr (ConstructionItems));
        }
        public string ToGoldMoneyString()
        {
            return ToShortValueStr (GoldMoney);
        }

        /// <summary>
        /// Divides by the largest of 1e9, 1e6 and 1e3 that v reaches, then appends the literal b, m
        /// or k with at most one decimal in invariant culture. For example, 1,234,567 gives "1.2m"
        /// and 999 gives "999". Rounding happens after the unit is chosen, so 999,960 gives
        /// "1000k", not "1m". Negative values skip every branch, so -2500 prints as "-2500".
        /// </summary>
        public static string ToShortValueStr(double v) 
        {
            if (v >= 1000000000)
            {
                var k = v / 1000000000;
                return k.ToString("#0.#b", NumberFormatInfo.InvariantInfo);
            }
            if (v >= 1000000)
            {
                var k = v / 1000000;
                return k.ToString("#0.#m", NumberFormatInfo.InvariantInfo);                
            }
            if (v >= 1000)
            {
                var k = v / 1000;
                return k.ToString("#0.#k", NumberFormatInfo.InvariantInfo);
            }

            return v.ToString("0.#", NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Returns the first positive amount in the order money, uranium, titanite, gold, biochips,
        /// black crystals, construction items. It returns 0 when no field is positive, including
        /// when all are negative.
        /// </summary>
        public double GetAny()
        {
            if (Money > 0) return Money;
            if (Uranium > 0) return Uranium;
            if (Titanite > 0) return Titanite;
            if (GoldMoney > 0) return GoldMoney;
            if (Biochips > 0) return Biochips;
            if (BlackCrystals > 0) return BlackCrystals;
            if (ConstructionItems > 0) return ConstructionItems;
            return 0;
        }

        /// <summary>
        /// Compares all seven fields exactly with double.Equals, which, unlike ==, treats NaN as
        /// equal to NaN.
        /// </summary>
        public bool Equals(Resources other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;

            return other.GoldMoney.Equals(GoldMoney) &&
                   other.Money.Equals(Money) && 
                   other.Uranium.Equals(Uranium) && 
                   other.Titanite.Equals(Titanite) &&
				   other.Biochips.Equals(Biochips) &&
				   other.BlackCrystals.Equals(BlackCrystals) &&
                    other.ConstructionItems.Equals(ConstructionItems);
        }

        public bool NotEquals(Resources other)
        {
            return !Equals(other);
        }

        /// <summary>
        /// True only when every field is at least r's. Two bundles can therefore be incomparable:
        /// money 5 and uranium 1 against money 1 and uranium 5 fails both this and LessOrEquals.
        /// </summary>
        public bool GreaterOrEquals(Resources r)
        {
            return GoldMoney >= r.GoldMoney && Money >= r.Money && Uranium >= r.Uranium && Titanite >= r.Titanite &&
                   Biochips >= r.Biochips && BlackCrystals >= r.BlackCrystals && ConstructionItems >= r.ConstructionItems;
        }

        /// <summary>
        /// True when every field is at least r's and one or more differ. For example, money 5 and
        /// uranium 2 against money 5 and uranium 1 gives true, while equal bundles give false.
        /// </summary>
        public bool Greater(Resources r)
        {
            return GreaterOrEquals(r) && NotEquals(r);
        }

        public bool LessOrEquals(Resources r)
        {
            return GoldMoney <= r.GoldMoney && Money <= r.Money && Uranium <= r.Uranium && Titanite <= r.Titanite
			&& Biochips <= r.Biochips && BlackCrystals <= r.BlackCrystals && ConstructionItems <= r.ConstructionItems;
        }

        /// <summary>
        /// Fields of r that MathHelper.IsZero accepts are skipped, so they never block the result,
        /// even when this holds less of them. Every other field needs this at or above r's amount,
        /// and a null r gives false.
        /// </summary>
        public bool CanSubstract(Resources r)
        {
            if (r == null) return false;
            return (MathHelper.IsZero(r.GoldMoney) || GoldMoney >= r.GoldMoney) &&
                (MathHelper.IsZero(r.Uranium) || Uranium >= r.Uranium) &&
                (MathHelper.IsZero(r.Titanite) || Titanite >= r.Titanite) &&
                (MathHelper.IsZero(r.Money) || Money >= r.Money) &&
                    (MathHelper.IsZero(r.Biochips) || Biochips >= r.Biochips)&&
                   (MathHelper.IsZero(r.BlackCrystals) || BlackCrystals >= r.BlackCrystals)&&
                (MathHelper.IsZero(r.ConstructionItems) || ConstructionItems >= r.ConstructionItems);
        }

        /// <summary>
        /// Applies each bundle in turn to this instance and returns it. An empty argument list
        /// leaves it unchanged.
        /// </summary>
        public Resources Add(params Resources[] rc)
        {
            return Change(1, rc);
        }

        public Resources Substract(params Resources[] rc)
        {
            return Change(-1, rc);
        }

        /// <summary>
        /// Shared by the params Add and Substract, with sign +1 or -1.
        /// </summary>
        private Resources Change(int sign, params Resources[] rc)
        {
            foreach (var r in rc) Change(r, sign);
            return this;
        }

        /// <summary>
        /// The single-bundle Add and Substract change this and return it, so a.Add(b).Substract(c)
        /// chains.
        /// </summary>
        public Resources Add(Resources r)
        {
            return Change(r, 1);
        }

        public Resources Substract(Resources r)
        {
            return Change(r, -1);
        }

        /// <summary>
        /// Clones r first, so only the returned copy changes and neither r nor sr is modified.
        /// </summary>
        public static Resources Substract(Resources r, Resources sr)
        {
            r = r.Clone();
            r.Substract(sr);
            return r;
        }

        /// <summary>
        /// Adds sign times each of r's seven fields with no clamping, so a subtraction can drive
        /// fields negative, unlike Withhold.
        /// </summary>
        private Resources Change(Resources r, int sign)
        {
            GoldMoney += sign * r.GoldMoney;
            Money += sign * r.Money;
            Uranium += sign * r.Uranium;
            Titanite += sign * r.Titanite;
            Biochips += sign * r.Biochips;
            BlackCrystals += sign * r.BlackCrystals;
            ConstructionItems += sign * r.ConstructionItems;
            return this;
        }

        /// <summary>
        /// Subtracts r but stops each non-gold field at zero, while GoldMoney alone may go
        /// negative. For example, Money 30 withholding 50 gives 0, but GoldMoney 30 withholding 50
        /// gives -20.
        /// </summary>
        public Resources Withhold(Resources r)
        {
            GoldMoney -= r.GoldMoney;
            Money = Math.Max(Money - r.Money, 0);
            Uranium = Math.Max(Uranium - r.Uranium, 0);
            Titanite = Math.Max(Titanite - r.Titanite, 0);
            Biochips = Math.Max(Biochips - r.Biochips, 0);
            BlackCrystals = Math.Max(BlackCrystals - r.BlackCrystals, 0);
            ConstructionItems = Math.Max(ConstructionItems - r.ConstructionItems, 0);
            return this;
        }

        /// <summary>
        /// Multiplies only fields that are already positive by the matching factor in k, so zero
        /// and negative fields keep their value. For example, money 100 and uranium 0 with factors
        /// 1.5 and 2 give money 150 and uranium 0. A zero factor wipes out a positive field.
        /// </summary>
        public void Accelerate(Resources k)
        {
            if (GoldMoney > 0) GoldMoney *= k.GoldMoney;
            if (Money > 0) Money *= k.Money;
            if (Uranium > 0) Uranium *= k.Uranium;
            if (Titanite > 0) Titanite *= k.Titanite;
            if (Biochips > 0) Biochips *= k.Biochips;
            if (BlackCrystals > 0) BlackCrystals *= k.BlackCrystals;
            if (ConstructionItems > 0) ConstructionItems *= k.ConstructionItems;
        }

        /// <summary>
        /// Works on a clone, leaving r unchanged.
        /// </summary>
        public static Resources Accelerate(Resources r, Resources k)
        {
            r = r.Clone();
            r.Accelerate(k);
            return r;
        }

        /// <summary>
        /// Multiplies all seven fields, gold and negative values included.
        /// </summary>
        public void Scale(double k)
        {
            GoldMoney *= k;
            Money *= k;
            Uranium *= k;
            Titanite *= k;
            Biochips *= k;
            BlackCrystals *= k;
            ConstructionItems *= k;
        }

        /// <summary>
        /// The mask selects fields only by being positive. For example, a mask with Money 1 and the
        /// rest 0, with k 2, doubles Money alone.
        /// </summary>
        public void ScaleByMask(double k, Resources mask)
        {
            if (mask.GoldMoney > 0) this.GoldMoney *= k;
            if (mask.Money > 0) this.Money *= k;
            if (mask.Uranium > 0) this.Uranium *= k;
            if (mask.Titanite > 0) this.Titanite *= k;
            if (mask.Biochips > 0) this.Biochips *= k;
            if (mask.BlackCrystals > 0) this.BlackCrystals *= k;
            if (mask.ConstructionItems > 0) this.ConstructionItems *= k;
            
        }

        public static Resources Scale(Resources r, double k)
        {
            r = r.Clone();
            r.Scale(k);
            return r;
        }

        /// <summary>
        /// Goes through the cloning Scale, so res * k returns a new bundle and leaves res
        /// unchanged. Only the order with Resources on the left is defined.
        /// </summary>
        public static Resources operator *(Resources res, double k)
        {
            return Scale(res, k);
        }

        /// <summary>
        /// Rounds each field to the nearest whole number with halves going away from zero, the same
        /// result as Round.
        /// </summary>
        public Resources RoundAll()
        {
            GoldMoney = Math.Round(GoldMoney, MidpointRounding.AwayFromZero);
            Money = Math.Round(Money, MidpointRounding.AwayFromZero);
            Uranium = Math.Round(Uranium, MidpointRounding.AwayFromZero);
            Titanite = Math.Round(Titanite, MidpointRounding.AwayFromZero);
            Biochips = Math.Round(Biochips, MidpointRounding.AwayFromZero);
            BlackCrystals = Math.Round(BlackCrystals, MidpointRounding.AwayFromZero);
            GoldMoney = Math.Round(GoldMoney, MidpointRounding.AwayFromZero);
            ConstructionItems = Math.Round(ConstructionItems, MidpointRounding.AwayFromZero);
            return this;
        }

        /// <summary>
        /// Halves round away from zero, so 2.5 becomes 3 and -2.5 becomes -3, whereas Math.Round's
        /// default would turn 2.5 into 2.
        /// </summary>
        public Resources Round()
        {
            Money = Math.Round(Money, MidpointRounding.AwayFromZero);
            Uranium = Math.Round(Uranium, MidpointRounding.AwayFromZero);
            Titanite = Math.Round(Titanite, MidpointRounding.AwayFromZero);
            Biochips = Math.Round(Biochips, MidpointRounding.AwayFromZero);
            BlackCrystals = Math.Round(BlackCrystals, MidpointRounding.AwayFromZero);
            GoldMoney = Math.Round(GoldMoney, MidpointRounding.AwayFromZero);
            ConstructionItems = Math.Round(ConstructionItems, MidpointRounding.AwayFromZero);
            return this;
        }

        /// <summary>
        /// Rounds toward positive infinity, so 1.1 becomes 2 and -1.1 becomes -1. It returns this
        /// for chaining.
        /// </summary>
        public Resources Ceiling()
        {
            Money = Math.Ceiling(Money);
            Uranium = Math.Ceiling(Uranium);
            Titanite = Math.Ceiling(Titanite);
            Biochips = Math.Ceiling(Biochips);
            BlackCrystals = Math.Ceiling(BlackCrystals);
            GoldMoney = Math.Ceiling(GoldMoney);
            ConstructionItems = Math.Ceiling(ConstructionItems);
            return this;
        }

        /// <summary>
        /// Rounds toward negative infinity, so -1.1 becomes -2. Unlike Ceiling it returns nothing.
        /// </summary>
        public void Floor()
        {
            Money = Math.Floor(Money);
            Uranium = Math.Floor(Uranium);
            Titanite = Math.Floor(Titanite);
            Biochips = Math.Floor(Biochips);
            BlackCrystals = Math.Floor(BlackCrystals);
            GoldMoney = Math.Floor(GoldMoney);
            ConstructionItems = Math.Floor(ConstructionItems);
        }

        /// <summary>
        /// Builds a new instance on each call. Every field is double.MaxValue, so IsHuge and
        /// IsInvalid are true for it.
        /// </summary>
        public static Resources GetMaxValue()
        {
            return new Resources(double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue, double.MaxValue);
        }

        /// <summary>
        /// Treats a null operand as all zeros and returns a new bundle with no clamping. For
        /// example, null minus money 5 gives money -5.
        /// </summary>
        public static Resources operator -(Resources a, Resources b)
        {
            if (a == null)
            {
                a = new Resources();
            }

            if (b == null)
            {
                b = new Resources();
            }

            var resources = new Resources();
            resources.GoldMoney = a.GoldMoney - b.GoldMoney;
            resources.Money = a.Money - b.Money;
            resources.Uranium = a.Uranium - b.Uranium;
            resources.Titanite = a.Titanite - b.Titanite;
            resources.Biochips = a.Biochips - b.Biochips;
            resources.BlackCrystals = a.BlackCrystals - b.BlackCrystals;
            resources.ConstructionItems = a.ConstructionItems - b.ConstructionItems;
            return resources;
        }

        /// <summary>
        /// Works on a clone, leaving r unchanged.
        /// </summary>
        public static Resources Round(Resources r)
        {
            r = r.Clone();
            r.Round();
            return r;
        }

        /// <summary>
        /// Raises each field to at least min's value.
        /// </summary>
        public void ThresholdMin(Resources min)
        {
            GoldMoney = Math.Max(GoldMoney, min.GoldMoney);
            Money = Math.Max(Money, min.Money);
            Uranium = Math.Max(Uranium, min.Uranium);
            Titanite = Math.Max(Titanite, min.Titanite);
            Biochips = Math.Max(Biochips, min.Biochips);
            BlackCrystals = Math.Max(BlackCrystals, min.BlackCrystals);
            ConstructionItems = Math.Max(ConstructionItems, min.ConstructionItems);
        }

        /// <summary>
        /// Lowers each field to at most max's value.
        /// </summary>
        public void ThresholdMax(Resources max)
        {
            GoldMoney = Math.Min(GoldMoney, max.GoldMoney);
            Money = Math.Min(Money, max.Money);
            Uranium = Math.Min(Uranium, max.Uranium);
            Titanite = Math.Min(Titanite, max.Titanite);
            Biochips = Math.Min(Biochips, max.Biochips);
            BlackCrystals = Math.Min(BlackCrystals, max.BlackCrystals);
            ConstructionItems = Math.Min(ConstructionItems, max.ConstructionItems);
        }

        /// <summary>
        /// Applies min first and then max, so max wins where the two conflict. For example, a value
        /// of 5 with min 10 and max 8 becomes 10 and then 8.
        /// </summary>
        public void Threshold(Resources min, Resources max)
        {
            ThresholdMin(min);
            ThresholdMax(max);
        }

        /// <summary>
        /// A plain sum of all seven fields, gold included, so negative fields pull it down.
        /// </summary>
        public double Capacity()
        {
			return GoldMoney + Money + Uranium + Titanite + Biochips + BlackCrystals + ConstructionItems;
        }

        public bool IsInvalid()
        {
            return IsNaN() || IsHuge() || IsNegative();
        }

        /// <summary>
        /// Needed as its own check because NaN fails every comparison in IsHuge and IsNegative.
        /// </summary>
        public bool IsNaN()
        {
            return double.IsNaN(GoldMoney) || double.IsNaN(Money) || double.IsNaN(Titanite) || double.IsNaN(Uranium) ||
                   double.IsNaN(Biochips) || double.IsNaN(BlackCrystals) || double.IsNaN(ConstructionItems);
        }

        /// <summary>
        /// True when any field is strictly above HugeImpl, positive infinity included.
        /// </summary>
        public bool IsHuge()
        {
            return GoldMoney > HugeImpl || Money > HugeImpl || Titanite > HugeImpl || Uranium > HugeImpl ||
                   Biochips > HugeImpl || BlackCrystals > HugeImpl || ConstructionItems > HugeImpl;
        }

        /// <summary>
        /// Tests only five fields. GoldMoney and Money are left out, so negative values there do
        /// not make IsInvalid true.
        /// </summary>
        public bool IsNegative()
        {
            return  Uranium < 0
                  || Titanite < 0
                  || Biochips < 0
                  || BlackCrystals < 0
				  || ConstructionItems < 0;
        }

        /// <summary>
        /// Uses the summed Capacity, so positive and negative fields can cancel out: money 5 with
        /// uranium -5 counts as empty. A NaN field makes the sum NaN, which is not &lt;= 0, so such
        /// a bundle is not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return Capacity() <= 0;
        }

        /// <summary>
        /// Counts only strictly positive fields, so zero and negative amounts don't count.
        /// </summary>
        public bool MoreThenOneResource()
        {
            int resources = 0;
            if (Money > 0) resources++;
            if (Uranium > 0) resources++;
            if (Titanite > 0) resources++;
            if (GoldMoney > 0) resources++;
            if (Biochips > 0) resources++;
            if (BlackCrystals > 0) resources++;
            if (ConstructionItems > 0) resources++;
            return resources > 1;
        }

        /// <summary>
        /// Negates gold, money, uranium and titanite only. Biochips and black crystals are passed
        /// as 0 and construction items takes its default of 0, so those three are dropped rather
        /// than negated.
        /// </summary>
        public Resources Invert()
        {
            return new Resources(-GoldMoney, -Money, -Uranium, -Titanite, 0, 0);
        }

        /// <summary>
        /// Returns the first positive field in the order money, titanite, uranium, gold, biochips,
        /// black crystals, construction items. When none is positive it throws, unlike
        /// ToResourcesType, which returns -1.
        /// </summary>
        public ResourceTypeId GetResourceTypeId()
        {
            if (Money > 0) return ResourceTypeId.Money;
            if (Titanite > 0) return ResourceTypeId.Titanite;
            if (Uranium > 0) return ResourceTypeId.Uranium;
            if (GoldMoney > 0) return ResourceTypeId.GoldMoney;
            if (Biochips > 0) return ResourceTypeId.Biochips;
            if (BlackCrystals > 0) return ResourceTypeId.BlackCrystals;
            if (ConstructionItems > 0) return ResourceTypeId.ConstructionItems;

            throw new ArgumentException("Resources are empty");
        }

        /// <summary>
        /// Requires the exact same runtime type, so an instance of a derived class never equals a
        /// plain Resources.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Resources) obj);
        }

        /// <summary>
        /// Combines the seven field hashes in turn by multiplying by 397 and XOR-ing, with
        /// unchecked letting the product wrap. Equal bundles hash alike because double.Equals and
        /// double.GetHashCode agree. Since the fields are mutable, a bundle used as a dictionary
        /// key must not be changed afterwards.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = GoldMoney.GetHashCode();
                result = (result*397) ^ Money.GetHashCode();
                result = (result*397) ^ Uranium.GetHashCode();
                result = (result*397) ^ Titanite.GetHashCode();
                result = (result*397) ^ Biochips.GetHashCode();
                result = (result*397) ^ BlackCrystals.GetHashCode();
                result = (result*397) ^ ConstructionItems.GetHashCode();
                return result;
            }
        }
    }
}
