using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    /// <summary>
    /// Settings form with three tabs. Tab values are the tab indices, so their order must match
    /// the order the tabs are built in.
    /// </summary>
    public class SettingsContext : FormContext<SettingsContext.State>
    {
        public class State
        {
            public Tab TabToOpen;

            /// <summary>
            /// The inner tab to show when TabToOpen is VariaSettings; null keeps the inner tab.
            /// </summary>
            public VariaSettingsContext.State VariaSettingsState;
        }

        public enum Tab
        {
            Profile,
            News,
            VariaSettings
        }

        public readonly TabsContext Tabs;

        private readonly VariaSettingsContext _variaSettings = new VariaSettingsContext();

        public SettingsContext()
        {
            Tabs = new TabsContext(new ProfileContext(), new NewsTabContext(), _variaSettings);
        }

        /// <summary>
        /// Runs before the form enables this context, so the requested tab is the first one
        /// enabled.
        /// </summary>
        protected override void OnStateChanged()
        {
            CheckEmptyState();

            if (CurrentState.TabToOpen == Tab.VariaSettings && CurrentState.VariaSettingsState != null)
                _variaSettings.OpenTab(CurrentState.VariaSettingsState.TabToOpen);

            Tabs.Index = (int) CurrentState.TabToOpen;
        }

        protected override void OnDisabled()
        {
            // Kept in the state, so going back to this form shows the tab it was left on.
            CurrentState.TabToOpen = (Tab) Tabs.Index;
        }
    }
}
