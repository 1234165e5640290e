/*
 * Represents one notification group row with three mutually exclusive options: enabled, enabled
 * without sound and disabled. Each option is exposed as its own BoolProperty for binding. Set
 * loads the group, its notification text and the initial state, and the click handlers switch the
 * state locally. NotificationState and Group expose the current choice to other code.
 */
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class NotificationSettingsItemContext : SimpleContext, ISettableContext<NotificationSettingsItemContext.State>
    {
        /// <summary>
        /// Only this flag is constructed with true, so the row looks Enabled before the first Set,
        /// while NotificationState holds the enum's default until then.
        /// </summary>
        public readonly BoolProperty EnabledState = new BoolProperty(true);
        public readonly BoolProperty EnabledWithoutSoundState = new BoolProperty();
        public readonly BoolProperty DisabledState = new BoolProperty();
        public readonly StringProperty Notifications = new StringProperty();

        public class State
        {
            public NotificationSettingsGroup Group;
            public string Notifications;
            public NotificationState NotifState;
        }

        public NotificationSettingsItemContext()
        {
        }

        public NotificationState NotificationState { get; private set; }
        public NotificationSettingsGroup Group { get; private set; }

        public void Set(State state)
        {
            Group = state.Group;
            Notifications.Set(state.Notifications);
            SetNotificationState(state.NotifState);
        }

        public void OnEnabledClick()
        {
            // The click handlers change only this context's state; nothing here stores the choice
            // elsewhere.
            SetNotificationState(NotificationState.Enabled);
        }

        public void OnEnabledWithoutSoundClick()
        {
            SetNotificationState(NotificationState.EnabledWithoutSound);
        }

        public void OnDisabledClick()
        {
            SetNotificationState(NotificationState.Disabled);
        }

        private void SetNotificationState(NotificationState state)
        {
            // The property is stored before the switch, so a value outside the three cases is kept
            // but leaves all three flags as they were.
            NotificationState = state;

            // Each case writes all three flags so that exactly one is true; e.g. OnDisabledClick
            // after Enabled turns EnabledState false and DisabledState true.
            switch (state)
            {
                case NotificationState.Enabled:
                    EnabledState.Set(true);
                    EnabledWithoutSoundState.Set(false);
                    DisabledState.Set(false);
                    break;
                case NotificationState.EnabledWithoutSound:
                    EnabledState.Set(false);
                    EnabledWithoutSoundState.Set(true);
                    DisabledState.Set(false);
                    break;
                case NotificationState.Disabled:
                    EnabledState.Set(false);
                    EnabledWithoutSoundState.Set(false);
                    DisabledState.Set(true);
                    break;
            }
        }
    }
}
