/*
 * Global map tower menu with alliance attack-help controls and tower level. Refresh works out
 * whether a help request can be added or already exists for this note. It also opens the military
 * emitter info form.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;
using Assets.Mobile.ViewModel.Base.Popups.GlobalMap;
using AllianceHelpData = Assets.Core.Model.Gameplay.Alliances.Help.Data;
using LocationNote = Assets.Core.Model.Gameplay.Locations.Notes;
using Locations = Assets.Core.Model.Gameplay.Locations;
using AllianceHelp = Assets.Core.Model.Gameplay.Alliances.Help;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;

namespace Assets.Mobile.ViewModel.Military.Popups.GlobalMap
{
    public class MilitaryGlobalMapTowerMenuContext : GlobalMapTowerMenuContext
    {
        public readonly BoolProperty ShowAddRequestButton = new BoolProperty();
        public readonly BoolProperty HasRequest = new BoolProperty();

        public readonly IntProperty Level = new IntProperty();

        protected override void OnRefresh(UserReadGuard user)
        {
            // Base refresh runs first, since the code below reads Note.
            base.OnRefresh(user);

            var requestsAdding = user.Alliance.Help.CanCreateNewRequest(AllianceHelpData.AllianceHelpRequestTypeId.AttackSector, Note.Id);
            // The button needs both alliance help enabled and permission to create a new
            // attack-sector request for this note.
            ShowAddRequestButton.Set(user.Alliance.Help.IsEnabled && requestsAdding);

            var hasRequest = user.Alliance.Help.HasAttackRequest(Note.Id);
            HasRequest.Set(hasRequest);

            var towerData = Note.TowerInfo;
            // Without tower info, Level keeps whatever value it had before.
            if (towerData == null)
                return;

            Level.Set(towerData.Level);
        }

        public void OnAddRequest()
        {
            // Opens the attack help popup for this sector, then closes this menu.
            AppViewModel.Popups.Open(PopupType.AttackAllianceHelpPopup, new AllianceHelpPopupBaseContext.State(AllianceHelpData.AllianceHelpRequestTypeId.AttackSector, Note.Id));
            ClosePopup();
        }

        protected override void OpenEmitterInfoForm(UserRef<Locations.Location> locationRef)
        {
            // Opens the military emitter form, passing the location reference in its state.
            AppViewModel.Forms.Open(FormType.EmitterInfoForm, new MilitaryEmitterInfoContext.State
            {
                LocationRef = locationRef
            });
        }
    }
}
