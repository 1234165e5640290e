/*
 * Form for the research center building, with two tab contexts held in a TabsContext: building
 * info and the technology tree. Initialize binds the building info to the user's research center
 * and throws if the sector has none. Refresh picks the tab to show. OnDisabled saves the current
 * tab and resets the scroll fields, so the next opening starts on the saved tab.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.ScientificCenter
{
    public class ScientificCenterContext : FormContext<ScientificCenterContext.State>
    {
        public enum Tab
        {
            Info,
            TechTree1,
            TechTree2,
            TechTree3,
            TechTree4,
        }

        public class State
        {
            /// <summary>
            /// Cast to and from Tabs.Index, so Info is tab 0 and TechTree1 is tab 1.
            /// </summary>
            public Tab TabToOpen;
            public bool ScrollTop;
            public int ScrollToIndex;
        }


        public readonly TabsContext Tabs;
        public readonly TechTreeContext TechTree;
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);


        #region Initialization

        /// <summary>
        /// Creates its own tree; the other constructor accepts a tree supplied by the caller.
        /// </summary>
        public ScientificCenterContext()
            : this(new TechTreeContext())
        {
        }

        public ScientificCenterContext(TechTreeContext techTreeContext)
        {
            TechTree = techTreeContext;

            // BuildingInfo is created by its field initializer before this body runs, so it is not
            // null here; the order of the arguments sets the tab indexes.
            Tabs = new TabsContext(
                BuildingInfo,
                TechTree);
        }

        protected override void Initialize(UserReadGuard user)
        {
            var scObject = user.Sector.GetBuildingByType(SceneObjectTypeId.ResearchCenter);
            if (scObject == null)
                throw new NullReferenceException("ScientificCenter SceneObject not found");

            HelpText.Set("controls-wizardPopup-techTreeAssistantOnly");
            TitleText.SetLocalizedValue("forms-scientificCenter-header");
            BuildingInfo.Set(new UserRef<SceneObject>(user, scObject), TitleText);
        }

        protected override void Refresh(UserReadGuard user)
        {
            if (AppModel.IsActive && StaticData.Current == null)
                throw new InvalidOperationException("Cannot init ScientificCenter without StaticData");

            CheckEmptyState();

            // A quest that targets the research center forces the Info tab, overriding the saved
            // one.
            var openTab = (QuestsUtils.CheckTargetBuilding(SceneObjectTypeId.ResearchCenter)) ? Tab.Info : CurrentState.TabToOpen;
            Tabs.Index = (int)openTab;
        }

        protected override void OnEnabled()
        {
            // Scrolls the tree to the top when there is no state yet or when the state asks for
            // it.
            TechTree.IsScrollTop.Set(CurrentState == null || CurrentState.ScrollTop);
        }

        protected override void OnDisabled()
        {
            // Cleared so a later opening scrolls to the top only if the state is set again before
            // then.
            CurrentState.ScrollTop = false;
            CurrentState.ScrollToIndex = 0;
            CurrentState.TabToOpen = (Tab)Tabs.Index;
        }

        #endregion Initialization
    }
}
