/*
 * Popup view bound to LevelUpMissionContext that reports PopupType.LevelUpMissionPopup as its key,
 * with no added behaviour.
 */
namespace Assets.Mobile.Views.Base.Popups
{
    using Assets.Core.ViewModel;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Popups;

    public class LevelUpMissionPopup : Popup<LevelUpMissionContext>
    {
        public override PopupType Type
        {
            get
            {
                return PopupType.LevelUpMissionPopup;
            }
        }
    }
}
