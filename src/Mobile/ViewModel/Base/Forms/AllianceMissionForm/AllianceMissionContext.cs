/*
 * Drives a form with three tabs (description, mission info, ratings) for the one alliance mission
 * whose id is in the form state. The constructor builds one tab item per `Tab` value. Each item
 * pairs a child context with a callback that pushes the current mission id into that child. On
 * every refresh, triggered by mission change events, the form looks the mission up, records
 * whether it is completed and picks the starting tab from that.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    public class AllianceMissionContext : FormContext<AllianceMissionContext.State>
    {
        public class State
        {
            public long MissionId;
        }

        public enum Tab
        {
            Description,
            MissionInfo,
            Ratings
        }

        public readonly TabsContext Tabs;

        public readonly BoolProperty MissionCompleted = new BoolProperty();

        public AllianceMissionContext()
        {
            // Tab items are built in enum declaration order, so a tab's index equals its enum
            // position; reordering `Tab` changes which tab `Refresh` selects.
            var tabs                    = (Tab[])System.Enum.GetValues(typeof(Tab));
            var tabItems                = new TabItem[tabs.Length];

            for(var i = 0; i < tabs.Length; i++)
                tabItems[i]             = CreateTabItem(tabs[i]);

            Tabs                        = new TabsContext(tabItems);
        }

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-allianceMissionForm-formTitle");
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.Missions.OnMissionChanged);
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {

            var activeMission           = user.Alliance.Missions.GetAllianceMission(CurrentState.MissionId);

            // A mission that cannot be found counts as not completed.
            MissionCompleted.Set(activeMission != null && activeMission.MissionState == AllianceMissionState.Completed);

            // With the current enum order, index 0 is Description and 1 is MissionInfo: completed
            // missions open on the description tab, all others on mission info.
            Tabs.Index                  = MissionCompleted ? 0 : 1;
        }

        TabItem CreateTabItem(Tab tab)
        {
            switch(tab)
            {
                case Tab.Description:   return GetDescriptionTab();
                case Tab.MissionInfo:   return GetMissionInfoTab();
                case Tab.Ratings:       return GetRatingsTab();
                // An unknown value yields a null tab item.
                default:                return null;
            }
        }

        protected virtual TabItem GetDescriptionTab()
        {
            var context                 = new AllianceMissionDescriptionContext();

            // The lambda reads `CurrentState` when the callback runs, not when the tab is built,
            // so the child gets whatever mission id is current at that moment.
            return new TabItem(context, () => context.SetMissionId(CurrentState.MissionId));
        }

        protected virtual TabItem GetMissionInfoTab()
        {
            var context                 = new AllianceMissionInfoContext();

            return new TabItem(context, () => context.SetMissionId(CurrentState.MissionId));
        }

        protected virtual TabItem GetRatingsTab()
        {
            var context                 = new AllianceMissionRatings();

            return new TabItem(context, () => context.SetMissionId(CurrentState.MissionId));
        }
    }
}
