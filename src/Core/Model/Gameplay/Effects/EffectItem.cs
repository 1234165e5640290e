using System;
using System.Diagnostics.CodeAnalysis;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Effects
{
	/// <summary>
	/// State of a periodic action of an active effect
	/// </summary>
	public class PeriodicEffectActionState
	{
		/// <summary>
		/// Periodic action with specific action params
		/// </summary>
		[JsonAttribute("a")]
		public EffectPeriodicActionInfo ActionInfo;

		/// <summary>
		/// Next action time
		/// </summary>
		[JsonAttribute("l")]
		public DateTime NextActionTime;
	}

	/// <summary>
	/// Light info, without next action times
	/// </summary>
	public class PeriodicEffectActionStateLight
	{
		/// <summary>
		/// Periodic action with specific action params
		/// </summary>
		[JsonAttribute("a")]
		public EffectPeriodicActionInfo ActionInfo;
	}

	public class EffectInfo
	{
		[JsonAttribute("e")]
		public EffectTypeId TypeId;
		[JsonAttribute("d")]
		public double TimeSeconds;
		[JsonAttribute("p")]
		public double? Power;
		[JsonAttribute("r")]
		public bool AutoRemove;
		[JsonAttribute("t")]
		public EffectTargetTypeId TargetType;
	    [JsonAttribute("a")]
	    public EffectPeriodicActionInfo PeriodicAction;
	}

	/// <summary>
	/// Periodic effect actions
	/// </summary>
	public class EffectPeriodicActionInfo
	{
		/// <summary>
		/// Period between actions
		/// </summary>
		[JsonAttribute("p")]
        public TimeSpan Period;
		/// <summary>
		/// Periodic troops action params
		/// </summary>
		[JsonAttribute("t")]
		public EffectPeriodicActionTroops TroopsAction;

        /// <summary>
        /// Troops actions are compared with object.Equals, which is reference equality unless
        /// EffectPeriodicActionTroops overrides it.
        /// </summary>
        public bool Equals(EffectPeriodicActionInfo other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Period.Equals(other.Period) && Equals(TroopsAction, other.TroopsAction);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type match, so a derived instance never equals a base instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((EffectPeriodicActionInfo) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap on overflow instead of throwing in a checked
            // build.
            unchecked {
                return (Period.GetHashCode()*397) ^ (TroopsAction == null ? 0 : TroopsAction.GetHashCode());
            }
        }

        /// <summary>
        /// Uses static object.Equals, so two nulls are equal and one null is not, without recursing
        /// into this operator.
        /// </summary>
        public static bool operator ==(EffectPeriodicActionInfo left, EffectPeriodicActionInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EffectPeriodicActionInfo left, EffectPeriodicActionInfo right)
        {
            return !Equals(left, right);
        }
	}

	/// <summary>
	/// Contains overall types of periodic troops action
	/// </summary>
	public class EffectPeriodicActionTroops
	{
        public enum TroopsActionTypeId
        {
            /// <summary>
            /// Starts at 1, so a default 0 from missing JSON is not Give and makes the policy
            /// throw.
            /// </summary>
            Give=1
        };

		[JsonAttribute("a")]
		public TroopsActionTypeId ActionTypeId;
		[JsonAttribute("t")]
		public Troops.Troops Troops;
	}
}
