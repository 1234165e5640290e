using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    /// <summary>
    /// The settings tab that holds the other settings pages as inner tabs. Tab values are the
    /// inner tab indices.
    /// </summary>
    public class VariaSettingsContext : SimpleContext
    {
        public class State
        {
            public Tab TabToOpen;
        }

        public enum Tab
        {
            Options,
            ServerSettings,
            Help,
            About
        }

        public readonly TabsContext Tabs;

        public VariaSettingsContext()
        {
            Tabs = new TabsContext(new OptionsContext(), new ServerSelectionSettingsContext(), new HelpContext(), new AboutContext());
        }

        public void OpenTab(Tab tab)
        {
            Tabs.Index = (int) tab;
        }
    }
}
