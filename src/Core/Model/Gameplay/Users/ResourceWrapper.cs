/*
 * Writable view over a user's account resources. It adds in-place edits of Data.Resources, a Cache
 * step that copies sector and troop figures into the inherited public fields, and a full account
 * update under the current edit guard.
 */
using Assets.Core.Model.Gameplay.Common;

namespace Assets.Core.Model.Gameplay.Users
{
	public class ResourceWrapper : ResourceWrapperReadOnly
	{
		public ResourceWrapper(User user) : base(user)
		{
		}

		/// <summary>
		/// Set replaces the resources object, while Add and Substract change the existing one in
		/// place.
		/// </summary>
		public void Set(Resources resources)
		{
			Data.Resources = resources;
		}

		public void Add(Resources resources)
		{
			Data.Resources.Add(resources);
		}

		public void Substract(Resources resources)
		{
			Data.Resources.Substract(resources);
		}

		public void Cache(Normalization.SectorResources sectorResources, Resources troopsResources)
		{
			ResourcesPerHour = sectorResources.RealPerHourWithoutStorage;
			ResourcesLimit = sectorResources.Limit;
			ResourcesConsumedByTroops = troopsResources;
			ResourcesConsumedByBuildings = sectorResources.BuildingConsumption;
			ResourcesMiningPerHour = sectorResources.MiningPerHour;
		}

		public void UpdateAccount(Data.UserAccount account)
		{
			Data.Update(UserEditGuard.Current, account);
		}
	}
}
