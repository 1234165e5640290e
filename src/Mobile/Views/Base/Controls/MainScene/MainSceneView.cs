/*
 * On Awake, this Unity view takes a scene context, hands it to the MainSceneManager view model and
 * asks it to open either the map or the sector, as DefaultView selects. On destroy it resets that
 * manager. Modules is one static instance, so its references and event subscriptions are shared by
 * every MainSceneView and outlive any single scene.
 */
namespace Assets.Mobile.Views.Base.Controls.MainScene
{
    using System.Collections.Generic;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene;
    using Assets.Mobile.ViewModel.Base.Managers;

    public class MainSceneView : BaseView
    {
        public enum DefaultViews
        {
            Sector,
            Map
        }

        public static readonly MainSceneModulesManager Modules = new MainSceneModulesManager();

        public DefaultViews DefaultView;

        public MainSceneContext Context { get; private set; }

        protected sealed override void Awake()
        {
            var cx = GetContext();

            // The typed Context and the base view's Context are both set before base.Awake runs at
            // the end, so base initialization already sees the context.
            Context = cx;
            base.Context = cx;

            AppViewModel<MainSceneManager>.Impl.SetMainSceneContext(Context);

            switch (DefaultView)
            {
                case DefaultViews.Map:
                    AppViewModel<MainSceneManager>.Impl.OpenMap();
                    break;
                case DefaultViews.Sector:
                    AppViewModel<MainSceneManager>.Impl.OpenSector();
                    break;
            }

            base.Awake();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            AppViewModel<MainSceneManager>.Impl.Reset();
        }

        /// <summary>
        /// Iterator method: Context is read when the sequence is enumerated, not when this is
        /// called.
        /// </summary>
        public IEnumerable<PopupType> GetDoNotClosePopups()
        {
            if (Context.SessionChestAvailableReward)
                yield return PopupType.SessionChestLoyaltyPopup;
        }

        protected virtual MainSceneContext GetContext()
        {
            return AppViewModel<MainSceneManager>.Impl.Context;
        }
    }
}
