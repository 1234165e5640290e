using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Details of one gem type at one level: name, affected troops and every bonus it gives. It
    /// sends no commands.
    /// </summary>
    public class GemBonusesPopupContext : PopupContext<GemBonusesPopupContext.State>
    {
        public readonly GemInfoContext GemInfo = new GemInfoContext();

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            GemInfo.Set(CurrentState.GemType, CurrentState.GemLevel);
        }

        public void OnClose()
        {
            ClosePopup();
        }

        public class State
        {
            public SceneObjectType GemType;
            public int GemLevel;
        }
    }
}
