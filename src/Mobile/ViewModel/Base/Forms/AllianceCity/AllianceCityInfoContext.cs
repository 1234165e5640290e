namespace Assets.Mobile.ViewModel.Base.Forms.AllianceCity
{
    using System;
    using Core.Model;
    using Core.Model.Gameplay;
    using Core.ViewModel.Common.Contextes;
    using Core.ViewModel.Common.Contextes.Tabs;

    public class AllianceCityInfoContext : FormContext<AllianceCityInfoContext.State>
    {
        public enum Tab
        {
            Info,
            Units,
            Technologies,
            History
        }

        public class State
        {
            public Tab TabToOpen;

            public State() : this(Tab.Info)
            {
            }

            public State(Tab tabToOpen)
            {
                TabToOpen = tabToOpen;
            }
        }

        public TabsContext Tabs;

        public readonly AllianceCityInfoTabContext AllianceCityInfoTabContext = new AllianceCityInfoTabContext();
        public readonly AllianceCityUnitsTabContext AllianceCityUnitsTabContext = new AllianceCityUnitsTabContext();
        public readonly AllianceCityTechnologiesTabContext AllianceCityTechnologiesTabContext = new AllianceCityTechnologiesTabContext();
        public readonly AllianceCityHistoryTabContext AllianceCityHistoryTabContext = new AllianceCityHistoryTabContext();

        public AllianceCityInfoContext()
        {
            Tabs = new TabsContext(AllianceCityInfoTabContext,
                AllianceCityUnitsTabContext,
                AllianceCityTechnologiesTabContext,
                AllianceCityHistoryTabContext);
            Tabs.OnTabIndexChange += OnTabChange;
            TitleText.SetLocalizedValue("forms-allianceCity-title");

            using (var user = AppModel.EditUserOrUseCurrent())
            {
                user.Alliance.City.LoadCity();
            }
        }

        protected override void Refresh(UserReadGuard user)
        {
            CheckEmptyState();
            Tabs.Index = (int) CurrentState.TabToOpen;
        }

        private void OnTabChange()
        {
            CurrentState.TabToOpen = (Tab)Tabs.Index;
            HelpText.Set(GetHelpText(CurrentState.TabToOpen));
        }

        private static string GetHelpText(Tab tab)
        {
            switch (tab)
            {
                case Tab.Info:
                    return "forms-allianceCityInfo-infoTabHelp";
                case Tab.Units:
                    return "forms-allianceCityInfo-unitsTabHelp";
                case Tab.Technologies:
                    return "forms-allianceCityInfo-technologiesTabHelp";
                case Tab.History:
                    return "forms-allianceCityInfo-historyTabHelp";
                default:
                    throw new ArgumentOutOfRangeException("tab");
            }
        }
    }
}
