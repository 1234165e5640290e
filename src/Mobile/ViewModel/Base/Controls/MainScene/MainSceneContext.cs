/*
 * Keeps the sector and the global map in step with SectorActive. OpenSector and OpenMap set the
 * flag, turn off the view being hidden, and turn on the one being shown only while this context is
 * itself enabled. OnEnabled and OnDisabled apply the same choice when the context's own state
 * changes. Refresh copies the music, sound and session chest flags from the user's data whenever
 * game settings or the session chest change.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector;
using Assets.Mobile.ViewModel.Base.Controls.NotificationPopup;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    /// <summary>
    /// Context of the main scene, handed to MainSceneManager by the scene's view. It shows either
    /// the sector or the global map (SectorActive), keeps the sound settings and the managers that
    /// live as long as the scene: chat state, auto-opening and level-ups.
    /// The sector and the map are enabled here while they are shown, since views share them
    /// without always holding them.
    /// </summary>
    public class MainSceneContext : RefreshableContext
    {
        public readonly BoolProperty SectorActive = new BoolProperty();
        public readonly BoolProperty IsMusicEnabled = new BoolProperty();
        public readonly BoolProperty IsSoundEnabled = new BoolProperty();
        public readonly BoolProperty LoyaltyTabOpened = new BoolProperty();
        public readonly BoolProperty SessionChestAvailableReward = new BoolProperty();

        public readonly MainSceneChatContext Chat = new MainSceneChatContext();
        public readonly AutoFirstOpenContext AutoFirstOpening = new AutoFirstOpenContext();
        public readonly LevelUpManagerContext LevelUpManager = new LevelUpManagerContext();
        public readonly NotificationsContext Notifications = new NotificationsContext();
        public readonly MainSceneVipContext Vip;
        public readonly AutoReportOpeningContext AutoReportOpening;

        /// <summary>
        /// The VIP and report-opening contexts are optional and stay null when not given.
        /// </summary>
        public MainSceneContext(SectorContext sector, MainSceneVipContext vip = null, AutoReportOpeningContext autoReportOpeningContext = null)
        {
            Sector = sector;
            Vip = vip;
            AutoReportOpening = autoReportOpeningContext;
            // GetGlobalMapContext is virtual and is called from this constructor. An override
            // therefore runs before a derived constructor's body and cannot use anything that body
            // sets.
            GlobalMap = GetGlobalMapContext();
        }

        public SectorContext Sector { get; private set; }

        public BaseGlobalMapContext GlobalMap { get; private set; }

        /// <summary>
        /// Flavours override this to supply their own map context.
        /// </summary>
        protected virtual BaseGlobalMapContext GetGlobalMapContext()
        {
            return new BaseGlobalMapContext();
        }

        public void OpenSector()
        {
            SectorActive.Set(true);
            GlobalMap.Disable();
            // While the scene context is disabled, the sector is not turned on here; OnEnabled
            // turns it on later because SectorActive is now true.
            if (Enabled)
                Sector.Enable();
        }

        public void OpenMap()
        {
            SectorActive.Set(false);
            Sector.Disable();
            // Mirrors OpenSector: the map stays off until OnEnabled if the context is disabled.
            if (Enabled)
                GlobalMap.Enable();
        }

        protected override void OnEnabled()
        {
            // Only the view SectorActive chooses is enabled, so the sector and the map are never
            // both on through this path.
            if (SectorActive)
                Sector.Enable();
            else
                GlobalMap.Enable();
        }

        protected override void OnDisabled()
        {
            Sector.Disable();
            GlobalMap.Disable();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.GameSettings.OnChanged);
            Subscriber.Enable(user.SessionChest.ChestChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            IsMusicEnabled.Set(user.GameSettings.MusicEnabled);
            IsSoundEnabled.Set(user.GameSettings.SoundsEnabled);
            // The reward flag needs both the feature switched on in the settings and a reward
            // waiting on the user's chest.
            SessionChestAvailableReward.Set(AppModel.Settings.Features.SessionChest.Enabled && user.SessionChest.AvailableChestReward != null);
        }
    }
}
