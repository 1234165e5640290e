using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	/// <summary>
	/// The temporary mine a send goes to: its resource, amount and mining speed and, for the
	/// player's own occupation, how many more mines may still be taken.
	/// </summary>
	public class TroopsSendingDynamicMineContext : SimpleContext
	{
		public readonly BoolProperty IsDynamicMine = new BoolProperty();
		public readonly IntProperty ResourceType = new IntProperty();
		public readonly DoubleProperty ResourceCount = new DoubleProperty();
		public readonly DoubleProperty MiningSpeed = new DoubleProperty();
		public readonly BoolProperty IsHarvestCountVisible = new BoolProperty();
		public readonly IntProperty HarvestCount = new IntProperty();

		public void Set(UserReadGuard user, DynamicMineInfo mineInfo, TroopsOrderId orderId, long ownerId)
		{
			IsDynamicMine.Set(mineInfo != null && mineInfo.IsDynamicMine);
			if (!IsDynamicMine.Value)
				return;

			double speed, count;
			ResourceTypeId type;
			TroopsSendingHelper.GetDynamicMineParameters(user, mineInfo, out speed, out count, out type);
			ResourceType.Set((int)type);
			ResourceCount.Set(count);
			MiningSpeed.Set(speed);

			// The mine limit counts only the player's own occupations, the same check that
			// ValidateDynamicMineHarvestAmount makes before sending.
			IsHarvestCountVisible.Set(orderId == TroopsOrderId.Occupation && ownerId == AppModel.UserId);
			HarvestCount.Set(IsHarvestCountVisible.Value ? TroopsSendingHelper.GetHarvestCount(user, mineInfo) : 0);
		}
	}
}
