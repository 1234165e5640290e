/*
 * Popup opened for a map position chosen for the alliance city. Initialize picks the mode from
 * whether the user's alliance already has a city and shows the position text. The single button
 * either creates the city at that position or opens the alliance city teleport popup with it, then
 * closes this popup.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{

    public class GlobalMapAllianceCityPlacePopupContext : PopupContextRefreshable<MapPos>
    {
        public enum States
        {
            Build = 0,
            Replace
        }

        public readonly BoolProperty IsBuildMode = new BoolProperty();
        public readonly StringProperty Position = new StringProperty();

        protected override void Initialize(UserReadGuard user)
        {
            // Build mode applies when the alliance has no city yet. Otherwise the button leads to
            // relocating the existing one.
            IsBuildMode.Set(!user.Alliance.City.HasAllianceCity);
            Position.Set(LocationsHelper.GetMapPosString(CurrentState));
        }

        public void OnClick()
        {
            if (IsBuildMode)
            {
                AllianceCityHelper.CreateCity(CurrentState);
            }
            else
            {
                AppViewModel.Popups.Open(PopupType.AllianceCityTeleportPopup, CurrentState);
            }
            ClosePopup();
        }

        public override void ClosePopup()
        {
            Close(true);
        }
    }
}
