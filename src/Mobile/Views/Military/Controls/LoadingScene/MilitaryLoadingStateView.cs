/*
 * Loading screen for the main game that initialises its context, sets the UI camera depth and
 * follows game loading progress. On MainSceneLoading it is kept across the scene switch and drawn
 * above it. On SectorSceneLoading it destroys itself. While it is shown, Escape or Menu cancels
 * whatever popup is open.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Military;
using Assets.Core.Views.Base.Common;
using UnityEngine;

namespace Assets.Mobile.Views.Military.Controls.LoadingScene
{
    public class MilitaryLoadingStateView : BaseView<MilitaryLoadingStateContext>
    {
        public int BeforeMainSceneDepth = 10000;

        public Camera UICamera;
        public int StartingDepth = 0;

        public string WaitSceneName;

        protected void Start()
        {
            // Context.Init runs before the progress subscription, so the context is ready when the
            // first status event arrives.
            Context.Init();
            UICamera.depth = StartingDepth;
            StaticEvent.SubscribeSync<GlobalEventGameLoadingProgress>("GameLoadingStatusNotifier", HandleStatus);
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            StaticEvent.Unsubscribe<GlobalEventGameLoadingProgress>(HandleStatus);
        }

        protected void Update()
        {
            // Either key triggers the cancel. Frames with neither key return at once.
            if (!Input.GetKeyDown(KeyCode.Escape) && !Input.GetKeyDown(KeyCode.Menu)) return;
            var type = AppViewModel.Alerts.OpenedPopupType;
            // OpenedPopupType is null when no popup is open, and then nothing is cancelled.
            if (type != null)
                AppViewModel.Alerts.TryCancel((PopupType)type);
        }

        protected void HandleStatus(GlobalEventGameLoadingProgress e)
        {
            if (e == GlobalEventGameLoadingProgress.MainSceneLoading)
            {
                DontDestroyOnLoad(gameObject);
                UICamera.depth = BeforeMainSceneDepth;
            }
            if (e == GlobalEventGameLoadingProgress.SectorSceneLoading)
            {
                Destroy(gameObject);
            }
        }
    }
}
