/*
 * Form view model for the scientific center. Initialize finds the building, or throws if it is
 * missing. The form groups a building info tab with four tech tree tabs. Refresh fills the black
 * crystal count, a flag telling whether any reachable technology costs black crystals, the bonus
 * for researching all free technologies, and the researcher status. The chosen tab lives in the
 * shared State: OnTabIndexChanged and OnDisabled write TabToOpen, and Refresh reads it back and
 * applies ScrollToIndex. While an additional researcher is active, the researcher text refreshes
 * every normalization tick as a countdown.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.ScientificCenter
{
    public class MilitaryScientificCenterContext : FormContext<ScientificCenterContext.State>
    {
        /// <summary>
        /// Fixed type ids. They are compared with the building type, with black market pack ids in
        /// requirements, and with quest bonus items.
        /// </summary>
        private const int ScientificCenterTypeId = 127;
        private const int TechnologiesPackTypeId = 100;
        private const int ShipsPackTypeId = 101;
        private const int TechnologiesResearchersPackTypeId = 7001;
        private const int MiniTechnologiesResearchersPackTypeId = 7003;

        public readonly TabsContext Tabs;
        public readonly BuildingInfoTabContext BuildingInfo = new BuildingInfoTabContext(false);
        public readonly MilitaryTechTreeContext TechTree1 = new MilitaryTechTreeContext(ScientificCenterContext.Tab.TechTree1);
        public readonly MilitaryTechTreeContext TechTree2 = new MilitaryTechTreeContext(ScientificCenterContext.Tab.TechTree2);
        public readonly MilitaryTechTreeContext TechTree3 = new MilitaryTechTreeContext(ScientificCenterContext.Tab.TechTree3);
        public readonly MilitaryTechTreeContext TechTree4 = new MilitaryTechTreeContext(ScientificCenterContext.Tab.TechTree4);

        public readonly IntProperty BlackCrystalsCount = new IntProperty();
        public readonly BoolProperty ShowBlackCrystals = new BoolProperty();
        public readonly BoolProperty BonusActiveted = new BoolProperty();
        public readonly StringProperty TechlologiesBonus = new StringProperty();
        public readonly StringProperty TechlologiesBonusInfo = new StringProperty();
        public readonly StringProperty ResearcherInfo = new StringProperty();

        public MilitaryScientificCenterContext()
        {
            // The tab order defines the indices. The casts between Tabs.Index and
            // ScientificCenterContext.Tab in Refresh, OnDisabled and OnTabIndexChanged depend on
            // this order matching that enum.
            Tabs = new TabsContext(
                BuildingInfo,
                TechTree1,
                TechTree2,
                TechTree3,
                TechTree4);
        }

        protected override void Initialize(UserReadGuard user)
        {
            var scientificCenter = user.Sector.GetBuildingByType(ScientificCenterTypeId, 0);
            // The form cannot work without the building, so Initialize fails at once with an
            // exception instead of showing an empty form.
            if (scientificCenter == null)
            {
                throw new NullReferenceException("ScientificCenter SceneObject not found");
            }

            HelpText.Set("controls-wizardPopup-techTreeAssistantOnly");
            TitleText.SetLocalizedValue("forms-scientificCenter-header");

            // The building info tab shares TitleText with the form.
            BuildingInfo.Set(new UserRef<SceneObject>(user, scientificCenter), TitleText);

            Tabs.OnTabIndexChange += OnTabIndexChanged;
        }

        protected override void Subscribe(UserReadGuard user)
        {
            // Technology and researcher changes both affect what Refresh shows, so both trigger
            // it.
            Subscriber.Enable(user.Technologies.OnChanged);
            Subscriber.Enable(user.Researchers.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // StaticData.Current is used to check the tech tree and to read the bonus settings
            // below.
            if (AppModel.IsActive && StaticData.Current == null)
            {
                throw new InvalidOperationException("Cannot init ScientificCenter without StaticData");
            }

            CheckEmptyState();

            BlackCrystalsCount.Set((int)user.Resources.Raw.BlackCrystals);
            // True when at least one technology in the tree data exists for the user, costs black
            // crystals and has only pack or drawing requirements missing.
            ShowBlackCrystals.Set(
                StaticData.Current.TechnologyTreeData.Any(
                    element =>
                    {
                        var sceneObject = user.Technologies[element.TypeId];
                        return sceneObject != null && CheckIfIsAvailableBlackCrystalsTechnology(sceneObject);
                    }
                )
            );

            // A quest that targets this building forces the Info tab over the remembered one.
            // Otherwise the tab saved in State is reopened.
            var currentTabIndex = QuestsUtils.CheckTargetBuilding(ScientificCenterTypeId) ? (int) ScientificCenterContext.Tab.Info : (int) CurrentState.TabToOpen;
            Tabs.Index = currentTabIndex;
            // This runs after Tabs.Index is set, so the scroll target is applied to the tab
            // actually shown.
            SetTabScrollIndex(Tabs.Index);

            // All four trees refresh their statistics, not just the visible one.
            TechTree1.RefreshStatistics(user);
            TechTree2.RefreshStatistics(user);
            TechTree3.RefreshStatistics(user);
            TechTree4.RefreshStatistics(user);

            RefreshBonusData(user);
            RefreshResearcher(user);
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            // Only the researcher countdown changes with time, so the rest of Refresh is skipped
            // here.
            RefreshResearcher(user);
        }

        private void RefreshBonusData(UserReadGuard user)
        {
            // If no bonus is configured, the bonus properties are left as they were.
            if (StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent == null)
            {
                return;
            }

            BonusActiveted.Set(user.ConstructionData.FreeTechnologiesResearched);
            // The value is multiplied by 100 for display as a percentage. For example, a stored
            // 0.05 shows as 5.
            var bonusValue = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent.GetAny()*100;
            // Before activation the bonus text is empty and the info text explains how to earn the
            // bonus. After activation both texts show the bonus.
            TechlologiesBonus.Set(!BonusActiveted ? string.Empty : string.Format("+{0}", Localizer.Instance.Localize("forms-global-variableWithPercentage", bonusValue)));
            TechlologiesBonusInfo.Set(!BonusActiveted
                ? Localizer.Instance.Localize("controls-technologiesTree-allresearchedTechnologiesBonusInfo", bonusValue)
                : Localizer.Instance.Localize("controls-technologiesTree-allresearchedTechnologiesBonusActivated", bonusValue));
        }

        private void RefreshResearcher(UserReadGuard user)
        {
            // A null Researchers value is treated the same as having no active additional
            // researchers.
            var activatedResearchers = user.Researchers == null ? null : user.Researchers.GetAdditional();
            if (activatedResearchers != null && activatedResearchers.Count > 0)
            {
                // Per-tick refresh is enabled only while a countdown is shown. The else branch
                // turns it off.
                Subscriber.EnableOnNormalized(user);
                // The first active entry minus the current normalization time is formatted as the
                // remaining duration.
                ResearcherInfo.Set(FormatHelper.GetDateTimeString(activatedResearchers[0] - user.Normalization.Time));
            }
            else
            {
                Subscriber.DisableOnNormalized();

                var availableResearchers = BlackMarketItemsProvider.GetResearchers(user, BlackMarketItemsProvider.State.OwnItemsOnly);

                // Order of prompts: first, an owned researcher item with a free slot gives the
                // activate prompt. Next, a researcher pack found in quest bonuses gives the get
                // prompt. Otherwise the text is cleared.
                if (availableResearchers.Any() && user.Researchers != null && !user.Researchers.MaxAdditionalResearchersCountReached())
                {
                    ResearcherInfo.SetLocalizedValue("controls-actionPanel-build-activateWorkerAction");
                }
                else
                {
                    if (HasResearcherInPack(user))
                    {
                        ResearcherInfo.SetLocalizedValue("forms-scientificCenter-techTree-reseacherInfo-getReseacher");
                    }
                    else
                    {
                        ResearcherInfo.Set(null);
                    }
                }
            }
        }

        private void SetTabScrollIndex(int tabIndex)
        {
            // Only tech tree tabs take a scroll target, because the building info tab fails the
            // cast. A ScrollToIndex of zero or less means no scroll.
            var tab = Tabs[tabIndex] as MilitaryTechTreeContext;
            if (tab != null && CurrentState.ScrollToIndex > 0)
            {
                tab.TechnologyId.Set(CurrentState.ScrollToIndex);
            }
        }

        protected static bool CheckIfIsAvailableBlackCrystalsTechnology(SceneObject technology)
        {
            // Each link is null-checked, so a technology with partial sale info counts as not
            // using black crystals.
            return
                technology != null &&
                technology.SaleableInfo != null &&
                technology.SaleableInfo.Price != null &&
                technology.SaleableInfo.Price.BlackCrystals > 0 &&
                CheckIfIsAvailable(technology);
        }

        public static bool CheckIfIsAvailable(SceneObject technology)
        {
            // A technology with no purchase info or no missing list counts as available.
            if (technology.Buyable == null || technology.Buyable.MissingObjects == null)
            {
                return true;
            }

            // All returns true on an empty list, so a technology with nothing missing is
            // available.
            var result = technology.Buyable.MissingObjects.All(CheckIfIsUpgradeOrDrawingRequirment);
            return result;
        }

        public static bool CheckIfIsUpgradeOrDrawingRequirment(RequiredObject ro)
        {
            // A pack requirement counts only for the technologies and ships packs. Any other
            // requirement counts when static data maps its type id to a technology for drawing.
            if (ro.RequiredType == RequiredType.BlackMarketPackItem)
            {
                return ro.TypeId == TechnologiesPackTypeId ||
                       ro.TypeId == ShipsPackTypeId;
            }
            
            return StaticData.GetTechnologyForDrawing(ro.TypeId) != null;
        }

        protected override void OnDisabled()
        {
            // The current tab is saved so that reopening the form restores it.
            CurrentState.ScrollTop = false;
            CurrentState.TabToOpen = (ScientificCenterContext.Tab) Tabs.Index;
        }

        private void OnTabIndexChanged()
        {
            var newTab = (ScientificCenterContext.Tab)Tabs.Index;
            // Selecting Info only records it. Switching to a tree tab other than the remembered
            // one resets that tree. Reselecting the remembered tab keeps its state.
            if (newTab == ScientificCenterContext.Tab.Info)
            {
                CurrentState.TabToOpen = newTab;
            }
            else if (newTab != CurrentState.TabToOpen)
            {
                CurrentState.TabToOpen = newTab;
                var currentTab = Tabs[Tabs.Index] as MilitaryTechTreeContext;

                if (currentTab != null)
                {
                    currentTab.Reset();
                }
            }
        }

        private static bool HasResearcherInPack(UserReadGuard user)
        {
            return GetResearcherInPack(user) != null;
        }

        private static int? GetResearcherInPack(UserReadGuard user)
        {
            // First-deposit quests are scanned in order. For each quest the full researcher pack
            // is checked before the mini pack, and the first match is returned.
            var depositQuestIds = user.Quests.GetFirstDepositStates();
            foreach (var questId in depositQuestIds)
            {
                if (user.Quests[questId.QuestId].Bonuses.BlackMarketItems.ContainsKey(TechnologiesResearchersPackTypeId))
                {
                    return TechnologiesResearchersPackTypeId;
                }

                if (user.Quests[questId.QuestId].Bonuses.BlackMarketItems.ContainsKey(MiniTechnologiesResearchersPackTypeId))
                {
                    return MiniTechnologiesResearchersPackTypeId;
                }
            }

            return null;
        }

        public void ReseacherClick()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                bool maxResearcherReached = user.Researchers.MaxAdditionalResearchersCountReached();
                // When the researcher limit is reached the click does nothing.
                if (maxResearcherReached)
                {
                    return;
                }

                var availableResearches = BlackMarketItemsProvider.GetResearchers(user, BlackMarketItemsProvider.State.OwnItemsOnly);
                // Owned researcher items come first: one is used directly. The pack form opens
                // only when none is owned.
                if (availableResearches.Any())
                {
                    ConstructionWorkerHelper.BuyAndUseWorker(
                        user,
                        new ConstructionWorkerHelper.State(ConstructionWorkerHelper.WorkerTypes.ResearchWorker, true));
                }
                else
                {
                    var reseacherForBuy = GetResearcherInPack(user);
                    if (reseacherForBuy != null)
                    {
                        // Opens the packs form with the pack type id found in the quest bonuses.
                        // If there is none, the click does nothing.
                        AppViewModel.Forms.Open(
                            FormType.AggressivePacksForm,
                            new AggressivePacksFormContext.State(reseacherForBuy));
                    }
                }
            }
        }
    }
}
