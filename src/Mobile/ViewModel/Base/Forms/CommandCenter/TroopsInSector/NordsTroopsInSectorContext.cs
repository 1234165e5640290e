/*
 * Fills the troops-in-sector screen's contexts and handles its buttons. Refresh reads the user's
 * troops and bunker units, then ally reinforcements, into count and list contexts. The send
 * handlers first check that the user is on the map, then open the troops sending form with a
 * preset filter category and order. OpenBunker opens the bunker form directly.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.TroopsInSector
{
    public class NordsTroopsInSectorContext: TroopsInSectorContext
    {
        public readonly TroopsContext UserTroopsInSector = new TroopsContext();
        public readonly TroopsInfoParametersContext UserTroopsInSectorParameters = new TroopsInfoParametersContext();
        public readonly TroopsInfoParametersContext AllyTroopsParameters = new TroopsInfoParametersContext();
        public readonly TroopsInfoParametersContext BunkerTroopsParameters = new TroopsInfoParametersContext();

        /// <summary>
        /// One item per ally reinforcement unit, built by UnitHelper from the same filtered list
        /// that feeds AllyTroopsParameters.
        /// </summary>
        public readonly Assets.Core.ViewModel.Common.Contextes.Core.Collection<TroopInSectorItemContext> AllyTroopsInSector = new Assets.Core.ViewModel.Common.Contextes.Core.Collection<TroopInSectorItemContext>();
        
        protected override void Refresh(UserReadGuard user)
        {
            // The result may be null; the ?. below then passes null counts instead of throwing.
            var troops = user.Troops.Get();
            UserTroopsInSector.Set(user, troops, TroopsFilterCategories.ThisUserAll, TroopsOwnerType.Own);
            UserTroopsInSectorParameters.Set(user, troops?.CountByType, TroopsFilterCategories.ThisUserAll, TroopsOwnerType.Own);

            // Only this user's troops that are in this sector under the Bunker order.
            var bunkerTroops = user.Units.GetUnits(
                UnitFilterTypeId.Troops,
                UnitFilterStateId.InThisSector,
                UnitFilterOwnerId.ThisUser,
                TroopsOrderId.Bunker
            );

            BunkerTroopsParameters.Set(user, bunkerTroops, TroopsFilterCategories.ThisUserInBunker, TroopsOwnerType.Own);
            
            // Takes ally reinforcements in any state and keeps only those with a
            // StateInTargetSector. Sorting by UnitId keeps the list order stable between
            // refreshes.
            var allyTroopsInSector = user.Units.GetUnits (
                    UnitFilterTypeId.Troops,
                    UnitFilterStateId.Any,
                    UnitFilterOwnerId.Ally,
                    TroopsOrderId.Reinforcement)
                .Where(unit => unit.StateInTargetSector != null)
                .OrderBy(unit => unit.UnitId)
                .ToList();

            AllyTroopsInSector.Set(user,
                UnitHelper.CreateAllyUnitsList (user, allyTroopsInSector, TroopsFilterCategories.AllyUnit, null));

            AllyTroopsParameters.Set(user, allyTroopsInSector, TroopsFilterCategories.AllyUnitsAll, TroopsOwnerType.Foreign);
        }

        void Send(TroopsFilterCategories filterCategory, TroopsOrderId orderId)
        {
            // The read guard is disposed before the form opens. If the user is not on the map, no
            // form opens.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                if (!TroopsSendingHelper.IfUserOnMap(user))
                    return;
            }

            // Target and owner are both the current user. No troops are preselected, so the form
            // starts from the filter alone.
            AppViewModel.Forms.Open (
                FormType.TroopsSendingForm,
                new TroopsSendingContext.State {
                    FilterSettings = new TroopsFilterHelper.FilterSettings {
                        TargetId = AppModel.UserId,
                        OwnerId = AppModel.UserId
                    },
        
                    Filter = new TroopsFilterHelper.Filter
                    {
                        CategoryFilter = filterCategory,
                        KindIdfilter = TroopsKindId.All
                    },
        	OrderId = orderId,
                    SelectedSectorTroopsPayload = null,
                    SelectedBunkerTroops = null
                });
        }
        
        public void OnClickSendToBunker ()
        {
            // Sending to the bunker lists all of the user's own troops as candidates.
            Send (TroopsFilterCategories.ThisUserAll, TroopsOrderId.Bunker);
        }

        public void OnClickReturnFromBunker ()
        {
            // Returning lists only the troops now in the bunker.
            Send (TroopsFilterCategories.ThisUserInBunker, TroopsOrderId.Return);
        }
        
        public void OpenBunker ()
        {
            // Opens the bunker form on its troops info tab, without going through the map check.
            AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State() {TabToOpen = BunkerContext.Tab.TroopsInfo});
        }
    }
}
