/*
 * Shows the result of opening gem chests: the gems when a gem list is given and hidden gems
 * otherwise, an optional black-market button, and a link into the gems form's activation tab.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Popups.ActivategemPopup;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class OpenGemChestPopupContext : PopupContext<OpenGemChestPopupContext.State>
    {
        #region api

        public class State
        {
            public List<SceneObject> Gems;
            public bool ButtonGoToBlackMarket;
            public int ChestsCount;
        }

        public readonly StringProperty InfoText = new StringProperty();

        public readonly ContextList<GemInfoContext> Gems = new ContextList<GemInfoContext>();

        public readonly BoolProperty GoToBlackMarketShow = new BoolProperty(false);

        public readonly BoolProperty HideGems = new BoolProperty();

        #endregion

        /// <summary>
        /// Several chests opened at once come with no gem list, only their count.
        /// </summary>
        protected override void Set()
        {
            // When Gems is null, the gem list is left as it was, so only HideGems tells the view
            // to hide it.
            HideGems.Set(CurrentState.Gems == null);
            GoToBlackMarketShow.Set(CurrentState.ButtonGoToBlackMarket);
            if (CurrentState.Gems != null)
                Gems.Set(CurrentState.Gems);
        }

        #region external

        public void OpenGemsLab()
        {
            // The form opens before this popup closes.
            AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State
            {
                TabToOpen = GemsFormContext.Tab.Activation
            });
            ClosePopup();
        }

        #endregion
    }
}
