/*
 * Reinforcement help item whose action opens the troop sending form, set up to send the player's
 * own defensive troops to the requesting user as a reinforcement.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class ReinforcementRequestItemContext : AllianceHelpRequestItemBaseContext
	{
		protected override void DoAction()
		{
            // OwnerId is the current player and TargetId is the requester. No sector or bunker
            // troops are preselected, so the choice starts from the player's whole defensive troop
            // filter.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = AppModel.UserId,
                    TargetId = UserId,
                    MapObjTypeId = MapObjectTypeId.UserOrLocation
                },
                Filter = new TroopsFilterHelper.Filter
                {
                    CategoryFilter = TroopsFilterCategories.ThisUserAll,
                    KindIdfilter = TroopsKindId.Defensive
                },
                OrderId = TroopsOrderId.Reinforcement,
                SelectedSectorTroopsPayload = null,
                SelectedBunkerTroops = null,
            });
		}
	}
}
