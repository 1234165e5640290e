/*
 * Read side of the account resource wrapper. It binds to the user's account data once at
 * construction, answers affordability checks, and clamps stored resources to limits. It also holds
 * per-hour, limit and consumption figures that ResourceWrapper.Cache fills in. Both Threshold
 * overloads return the values as they were before clamping, so callers can compare before and
 * after.
 */
using Assets.Core.Model.Gameplay.Common;
using User = Assets.Core.Model.Gameplay.Users.User;
using UserAccount = Assets.Core.Model.Gameplay.Users.Data.UserAccount;

namespace Assets.Core.Model.Gameplay.Users
{
	public abstract class ResourceWrapperReadOnly
	{
		/// <summary>
		/// Lower bound passed to both Threshold overloads. Its first component is -double.MaxValue
		/// and the remaining six are 0.
		/// </summary>
		public static readonly Resources MinAccountResourcesLimit = new Resources(-double.MaxValue, 0, 0, 0, 0, 0, 0);

		protected readonly UserAccount Data;

		public Resources Raw
		{
			get { return Data.Resources; }
		}

		/// <summary>
		/// These cached figures start as empty Resources and keep those values until Cache runs.
		/// </summary>
		public Resources ResourcesPerHour = new Resources();
		public Resources ResourcesLimit = new Resources();
		public Resources ResourcesConsumedByTroops = new Resources();
		public Resources ResourcesConsumedByBuildings = new Resources();
		public Resources ResourcesMiningPerHour = new Resources();

		protected ResourceWrapperReadOnly(User user)
		{
			Data = user.GameData.Account.MustBeUpdatable();
		}

		public bool IsEnough(Resources resources)
		{
			return Data.Resources.CanSubstract(resources);
		}

		/// <summary> 
		/// Adjusts the player's resources to the system limits (removes resources over the limits).
		/// </summary>
		public Resources Threshold()
		{
			var currentResources = Data.Resources.Clone();
			Data.Resources.ThresholdMin(MinAccountResourcesLimit);
			return currentResources;
		}

		/// <summary> 
		/// Adjusts the player's resources to the system and player limits (removes resources over the limits).
		/// </summary>
		public Resources Threshold(Resources max)
		{
			var currentResources = Data.Resources.Clone();
			Data.Resources.Threshold(MinAccountResourcesLimit, max);
			return currentResources;
		}

		public ResourceTypeId GetResourceTypeId(Resources resources)
		{
			// Money wins over Uranium, which wins over Titanite: for example, Money 0, Uranium 5
			// and Titanite 3 gives Uranium. Null input, or no positive amount, falls back to
			// Money.
			if (resources == null) return ResourceTypeId.Money;
			if (resources.Money > 0) return ResourceTypeId.Money;
			if (resources.Uranium > 0) return ResourceTypeId.Uranium;
			if (resources.Titanite > 0) return ResourceTypeId.Titanite;
			return ResourceTypeId.Money;
		}
	}
}
