/*
 * View model for the research center's technology tree. Initialize builds a grid of rows, three
 * element contexts each, from the static TechnologyTreeData, and sets the black crystal and
 * lost-arts bonus displays. Subscribe ties refreshes to changes in the user's technologies, and
 * Refresh updates the crystal count and then every element from the user's data. The static
 * QuestsUtils.QuestTechTypeId is read once during the build to choose a scroll row and then
 * cleared. OpenBonusInfo and OpenBlackCrystalsInfo toggle a single InfoState, which is reset on
 * each enable.
 */
using System;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Localization;
using UnityEngine.Profiling;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;

namespace Assets.Mobile.ViewModel.Base.Forms.ScientificCenter
{
    public class TechTreeContext : RefreshableContext
    {
        public enum InfoStates
        {
            ShowNothing,
            ShowBonusInfo,
            ShowBlackCrystalsInfo,
        }

        /// <summary>
        /// Rows in tree order; row i holds the elements whose Y is i + 1.
        /// </summary>
        public readonly Collection<TreeRowContext<TechTreeElementContext>> TechTreeRows = new Collection<TreeRowContext<TechTreeElementContext>>();
        public readonly BoolProperty IsScrollTop = new BoolProperty();
        public readonly IntProperty ScrollIndex = new IntProperty();
        /// <summary>
        /// Holds an InfoStates value as an int.
        /// </summary>
        public readonly IntProperty InfoState = new IntProperty();
        public readonly BoolProperty BonusActiveted = new BoolProperty();
        public readonly BoolProperty LostArtsBonusAvailable = new BoolProperty();
        public readonly StringProperty BlackCrystalsCount = new StringProperty();
        public readonly BoolProperty ShowBlackCrystals = new BoolProperty();
        public readonly StringProperty TechlologiesBonus = new StringProperty();
        public readonly StringProperty TechlologiesBonusInfo = new StringProperty();

        protected override void OnEnabled()
        {
            InfoState.Set((int)InfoStates.ShowNothing);
        }

        protected override void Initialize(UserReadGuard user)
        {
            InitializeTree(user);

            if (AppModel.Triggers.Enabled)
                AppModel.Triggers.TechTreeOpened();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Technologies.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The crystal amount is cast to int for display, dropping any fraction.
            BlackCrystalsCount.Set(string.Format("{0}: {1}", Localizer.Instance.Localize("forms-blackMarket-protoCrystalsTabName"), (int)user.Resources.Raw.BlackCrystals));

            RefreshAllTechnologies(user);
        }

        protected virtual void InitializeTree(UserReadGuard user)
        {
            if (StaticData.Current == null)
                return;

            // Rows are built in a local list and handed to TechTreeRows in one call after the
            // loop.
            var rows = new System.Collections.Generic.List<TreeRowContext<TechTreeElementContext>>();

            var showBlackCrystals = false;
            foreach (TreeElement treeElement in StaticData.Current.TechnologyTreeData)
            {
                InitTreeItem(treeElement, rows);

                // Stops checking once one technology qualifies; elements with TypeId -1 are never
                // looked up in the user's technologies.
                if (!showBlackCrystals)
                {
                    if (treeElement.TypeId != -1)
                    {
                        SceneObject technolodgy = user.Technologies[treeElement.TypeId];
                        showBlackCrystals = CheckIfIsAvailableBlackCrystalsTechnology(technolodgy);
                    }
                }

                // For the quest's technology, ScrollIndex is its Y plus one, e.g. Y = 4 gives 5.
                if (QuestsUtils.QuestTechTypeId != null && treeElement.TypeId == QuestsUtils.QuestTechTypeId.GetValueOrDefault() && QuestsUtils.QuestTechTypeId.HasValue)
                {
                    ScrollIndex.Set(treeElement.Y + 1);
                }
            }
            ShowBlackCrystals.Set(showBlackCrystals);
            TechTreeRows.Set(rows);

            // The bonus texts are filled only when static data defines the bonus percent;
            // otherwise they keep their previous values.
            LostArtsBonusAvailable.Set(StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent != null);
            if (StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent != null)
            {
                BonusActiveted.Set(user.ConstructionData.FreeTechnologiesResearched);
                // The static value is scaled by 100 for display, e.g. 0.05 becomes 5.
                double bonus = StaticData.Current.FreeTechnologiesReseachedMiningBonusPercent.GetAny() * 100;

                TechlologiesBonus.Set(BonusActiveted ? string.Format("+{0}", Localizer.Instance.Localize("forms-global-variableWithPercentage", bonus)) : string.Empty);
                TechlologiesBonusInfo.Set(BonusActiveted ? Localizer.Instance.Localize("controls-technologiesTree-allresearchedTechnologiesBonusActivated", bonus) : Localizer.Instance.Localize("controls-technologiesTree-allresearchedTechnologiesBonusInfo", bonus));
            }

            // Cleared so the quest scroll target applies to this build only.
            QuestsUtils.QuestTechTypeId = null;
        }

        /// <summary>
        /// True only for an available technology whose drawing has a black-crystal price per part
        /// above zero; a null technology or a missing drawing gives false.
        /// </summary>
        protected virtual bool CheckIfIsAvailableBlackCrystalsTechnology(SceneObject technology)
        {
            if (technology == null || !CheckIfIsAvailable(technology))
            {
                return false;
            }

            var drawing = StaticData.GetDrawingForTechnology(technology.TypeId);
            return drawing != null && drawing.DrawingInfo.PricePerPart.BlackCrystals > 0;
        }

        /// <summary>
        /// With no buyable data or no missing-objects list, nothing blocks the technology.
        /// Otherwise every missing object must pass CheckIfIsUpgradeOrDrawingRequirment, and an
        /// empty list passes because All is true when there are no elements.
        /// </summary>
        public static bool CheckIfIsAvailable(SceneObject technology)
        {
            if (technology.Buyable == null || technology.Buyable.MissingObjects == null)
                return true;

            var result = technology.Buyable.MissingObjects.All(CheckIfIsUpgradeOrDrawingRequirment);

            return result;
        }

        /// <summary>
        /// Black market pack items pass only for type ids 100 and 101; any other requirement passes
        /// when GetTechnologyForDrawing finds a technology for its type id.
        /// </summary>
        public static bool CheckIfIsUpgradeOrDrawingRequirment(RequiredObject ro)
        {
            if (ro.RequiredType == RequiredType.BlackMarketPackItem)
            {
                return (ro.TypeId == 100 || ro.TypeId == 101);
            }

            return StaticData.GetTechnologyForDrawing(ro.TypeId) != null;
        }

        protected void InitTreeItem(TreeElement treeElement
            , System.Collections.Generic.List<TreeRowContext<TechTreeElementContext>> rows)
        {
            // Tree coordinates are 1-based and are converted here to a zero-based column and row.
            var x = treeElement.X - 1;
            var y = treeElement.Y - 1;

            // Adds as many rows as needed: Y = 3 on an empty list adds three rows and places the
            // element in rows[2]. Each new row has three element contexts, so X is expected to be
            // between 1 and 3.
            while (rows.Count <= y)
            {
                rows.Add(new TreeRowContext<TechTreeElementContext>(
                    GetElementContext(),
                    GetElementContext(),
                    GetElementContext()
                ));
            }

            var technologyContext = rows[y].Elements[x];

            // GetElementContext is virtual, so a derived tree may return null and leave that slot
            // empty.
            if (technologyContext != null)
                technologyContext.Set(treeElement);
        }

        /// <summary>
        /// Override point where a derived tree supplies its own element type.
        /// </summary>
        protected virtual TechTreeElementContext GetElementContext()
        {
            return new TechTreeElementContext();
        }

        private void RefreshAllTechnologies(UserReadGuard user)
        {
            foreach (TreeRowContext<TechTreeElementContext> row in TechTreeRows)
            {
                foreach (TechTreeElementContext techTree in row)
                {
                    RefreshTechnology(user, techTree);
                }
            }
        }

        /// <summary>
        /// Skips empty slots and technologies the user does not have. The element is then found
        /// again by type id across all rows, and the first match is returned. That is this context
        /// unless an earlier element has the same id, so each refresh scans the grid once per
        /// element.
        /// </summary>
        private void RefreshTechnology(UserReadGuard user, TechTreeElementContext context)
        {
            if (context.Type == null)
                return;

            var technolodgy = user.Technologies[context.Type.Id];
            if (technolodgy == null)
                return;

            TechTreeElementContext techTree = FindTechTreeElementContext(technolodgy.TypeId);
            if (techTree != null)
            {
                techTree.SetValues(user);
            }
        }

        private TechTreeElementContext FindTechTreeElementContext(int typeId)
        {
            foreach (TreeRowContext<TechTreeElementContext> row in TechTreeRows)
            {
                foreach (TechTreeElementContext techTree in row)
                {
                    if (techTree.Type != null && techTree.Type.Id == typeId)
                        return techTree;
                }
            }

            return null;
        }

        #region Actions

        /// <summary>
        /// Toggles between nothing and bonus info; when the black crystals panel is open, this
        /// closes it instead of switching, so ShowBlackCrystalsInfo goes to ShowNothing.
        /// </summary>
        public void OpenBonusInfo()
        {
            var state = InfoState.Value == (int)InfoStates.ShowNothing ? InfoStates.ShowBonusInfo : InfoStates.ShowNothing;
            InfoState.Set((int)state);
        }

        /// <summary>
        /// Mirrors OpenBonusInfo: when the bonus panel is open, this closes it rather than showing
        /// the crystals info.
        /// </summary>
        public void OpenBlackCrystalsInfo()
        {
            var state = InfoState.Value == (int)InfoStates.ShowNothing ? InfoStates.ShowBlackCrystalsInfo : InfoStates.ShowNothing;
            InfoState.Set((int)state);
        }

        #endregion
    }
}
