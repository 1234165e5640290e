/*
 * Drives the session chest icon in the main scene: its availability, a countdown and a state of
 * Waiting or RewardAvailable. While the context is enabled, it marks itself dirty whenever the
 * main scene's SectorActive value changes, and it also refreshes on chest change events. Refresh
 * ticks the countdown each normalization only while the feature is on, chest data exists and the
 * sector is active; otherwise it stops ticking and sets State to None. Clicks open the chest
 * popup, or a timer popup showing the chest's next finish time.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class SessionChestLoyaltyIconContext : RefreshableContext
    {
        #region Data
        public readonly BoolProperty IsAvaliable = new BoolProperty();
        public readonly BoolProperty TimerVisible = new BoolProperty();
        public readonly StringProperty TimerValue = new StringProperty();

        public readonly Property<SessionChestState> State = new Property<SessionChestState>();
        #endregion

        #region Properties and structures

        public enum SessionChestState
        {
            None = -1,
            Waiting = 0,
            RewardAvailable = 1,
        }
        #endregion

        #region Callbacks
        protected override void OnEnabled()
        {
            // The handler added here is removed in OnDisabled; if there is no main scene context
            // yet, both steps are skipped.
            var mainSceneContext = AppViewModel<MainSceneManager>.Impl.TryGetContext();
            if( mainSceneContext != null )
                mainSceneContext.SectorActive.OnChange += MarkAsDirty;
        }

        protected override void Subscribe( UserReadGuard user )
        {
            Subscriber.Enable( user.SessionChest.ChestChanged );
        }

        protected override void OnDisabled()
        {
            var mainSceneContext = AppViewModel<MainSceneManager>.Impl.TryGetContext();
            if( mainSceneContext != null )
                mainSceneContext.SectorActive.OnChange -= MarkAsDirty;
        }

        protected override void Refresh( UserReadGuard user )
        {
            // With the feature off or no chest data, nothing is updated, and IsAvaliable is never
            // set back to false here.
            if( !AppModel.Settings.Features.SessionChest.Enabled || !user.SessionChest.HasData )
                return;

            IsAvaliable.Set( true );

            // When the sector view is not active, ticking stops and State becomes None, so the
            // countdown does not run in the background.
            if( !AppModel.Settings.Features.SessionChest.Enabled || !AppViewModel<MainSceneManager>.Impl.Context.SectorActive.Value )
            {
                Subscriber.DisableOnNormalized();
                State.Set( SessionChestState.None );
                return;
            }

            Subscriber.EnableOnNormalized( user );

            // For example, a finish time of 10:05:00 with a normalized time of 10:04:30 gives 30
            // seconds: Waiting, with the timer shown. At zero or below, the timer text is cleared,
            // the timer is hidden and State becomes RewardAvailable.
            var diff = user.SessionChest.NextChestFinishTime - user.Normalization.Time;

            var isWaiting = diff.TotalSeconds > 0;
            TimerValue.Set( !isWaiting ? string.Empty : diff.GetDateTimeString( DateFormatModes.ThreeValues, false, false, false, true ) );
            TimerVisible.Set( isWaiting );
            State.Set( isWaiting ? SessionChestState.Waiting : SessionChestState.RewardAvailable );
        }

        public void OnClick()
        {
            AppViewModel.Popups.Open( PopupType.SessionChestLoyaltyPopup );
        }

        public void OnClickTimer()
        {
            using( var user = AppModel.ReadUser() )
            {
                // The deadline is read under a fresh read guard at click time.
                AppViewModel.Popups.Open( PopupType.TimerPopup, new TimerPopupContext.State()
                {
                    Deadline = user.SessionChest.NextChestFinishTime,
                    Message = Localizer.Instance.Localize( "popup-sessionChest-titleTimer" )
                } );
            }
        }
        #endregion
    }
}
