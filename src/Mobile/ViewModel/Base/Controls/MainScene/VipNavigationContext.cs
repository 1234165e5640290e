/*
 * Backs the VIP button: whether VIP is available, the VIP level and whether it is shown, whether
 * VIP is active, and the time left. Initialize sets IsAvaliable only when the VIP feature is
 * enabled for the user. Subscribe, Refresh and RefreshOnNormalized do nothing without it, so they
 * rely on Initialize having run first. An active VIP state turns on per-tick refresh, which
 * updates ActivationTime until the end time passes and then clears IsEnabled and stops ticking.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.Views.Base.Common.Bindings.Commands;
using Assets.Mobile.ViewModel.Base.Forms.VipStatus;
using System;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene
{
    public class VipNavigationContext : RefreshableContext
    {
        /// <summary>
        /// Set only in Initialize here, never cleared afterwards.
        /// </summary>
        public readonly BoolProperty IsAvaliable = new BoolProperty();

        public readonly BoolProperty IsEnabled = new BoolProperty();
        public readonly BoolProperty IsLevelVisible = new BoolProperty();
        public readonly IntProperty Level = new IntProperty();
        public readonly StringProperty ActivationTime = new StringProperty();

        protected override void Initialize( UserReadGuard user )
        {
            if( !AppModel.Settings.Features.Vip.IsEnabled( user ) )
                return;

            IsAvaliable.Set( true );

            // The level is shown only above zero.
            IsLevelVisible.Set( user.Vip.VipLevel > 0 );
            Level.Set( user.Vip.VipLevel );
            IsEnabled.Set( user.Vip.ActiveState != null );
        }

        protected override void Subscribe( UserReadGuard user )
        {
            if( !IsAvaliable )
                return;

            Subscriber.Enable( user.Vip.VipActiveStateChanged );
            Subscriber.Enable( user.Vip.VipLevelChanged );

            // Ticking is started only if VIP was already active when Initialize ran; later
            // activations are handled in Refresh.
            if( IsEnabled )
                Subscriber.EnableOnNormalized();
        }

        protected override void Refresh(UserReadGuard user)
        {
            if( !IsAvaliable )
                return;

            Level.Set(user.Vip.VipLevel);
            IsLevelVisible.Set( user.Vip.VipLevel > 0 );

            IsEnabled.Set(user.Vip.ActiveState != null);
            // Refresh only starts ticking; stopping it is left to RefreshOnNormalized once the
            // time runs out.
            if (IsEnabled.Value)
                Subscriber.EnableOnNormalized();
        }

        /// <summary>
        /// Virtual so that a subclass can change how the remaining time is formatted.
        /// </summary>
        protected virtual string GetDateString( TimeSpan timeLeft )
        {
            return timeLeft.GetDateTimeString( DateFormatModes.Short, false, false, true, true );
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            if( !IsAvaliable )
                return;

            // The feature is checked again on every tick, and the time left is measured against
            // server UTC time. For example, an end time of 18:00 at 17:00 leaves 3600 seconds and
            // updates the text; at or past the end time, the code falls through.
            if (AppModel.Settings.Features.Vip.IsEnabled(user) && user.Vip.ActiveState != null)
            {
                var allVipTimeLeft = user.Vip.ActiveState.EndTime - AppModel.ServerTime.UtcNow;
                if (allVipTimeLeft.TotalSeconds > 0)
                {
                    ActivationTime.Set(GetDateString( allVipTimeLeft ));
                    return;
                }
            }

            // ActivationTime keeps its last text; only IsEnabled and the ticking are turned off.
            IsEnabled.Set(false);
            Subscriber.DisableOnNormalized();
        }

        public void OnVipButtonClick()
        {
            var enabled = false;
            // Only the feature check needs the read guard; it is released before the form opens.
            using( var user = AppModel.ReadUser() )
                enabled = AppModel.Settings.Features.Vip.IsEnabled( user );

            if (enabled)
                AppViewModel.Forms.Open(FormType.VipStatusForm, new VipStatusContext.State());
        }
    }
}
