/*
 * Fills a popup for one wisdom skill whose id comes from the popup's state, using the skill's
 * level from static data and the user's research state read under a user guard. Set decides which
 * of the level's first two skills are highlighted and picks the description texts, price and bonus
 * rows, or it closes the popup if the skill is already researched or active. OnClick opens a
 * purchase confirmation for the shown price, and the buy command for the selected id runs only
 * when the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Wisdom.Commands;
using Assets.Core.Model.Gameplay.Wisdom.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo.Wisdom;
using Assets.Mobile.ViewModel.Base.Helpers;

#pragma warning disable 169, 649

namespace Assets.Mobile.ViewModel.Base.Popups
{
    public class WisdomPopupContext : PopupContext<WisdomPopupContext.State>
    {
        /// <summary>
        /// Carries the id of the skill the popup was opened for; it can only be set through the
        /// constructor.
        /// </summary>
        public class State
        {
            public State(int selectedTypeId)
            {
                SelectedTypeId = selectedTypeId;
            }

            public int SelectedTypeId { get; private set; }
        }

        #region Properties

        public readonly IntProperty FirstTypeId = new IntProperty();
        public readonly IntProperty SecondTypeId = new IntProperty();
        public readonly BoolProperty IsFirstActive = new BoolProperty();
        public readonly BoolProperty IsSecondActive = new BoolProperty();
        public readonly BoolProperty IsAvailableToBuy = new BoolProperty();
        public readonly ContextList<WisdomBonusContext> Bonuses = new ContextList<WisdomBonusContext>();
        public readonly LongProperty Price = new LongProperty();
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty Description = new StringProperty();
        public readonly StringProperty Description2 = new StringProperty();

        #endregion

        protected override void Set()
        {
            var wisdomSkillData = StaticData.Current.WisdomSkillsData;

            var skillLevel = wisdomSkillData.GetSkillLevel(CurrentState.SelectedTypeId);
            var level = wisdomSkillData.GetLevel(skillLevel);

            var localizer = Localizer.Instance;

            // The Locked default is always overwritten inside the guard; the state and the user's
            // wisdom level are copied out so the guard can be released before the rest of the
            // work.
            var state = WisdomHelper.ResearchState.Locked;
            int userLevel;
            using (var userGuard = AppModel.ReadUserOrUseCurrent())
            {
                state = WisdomHelper.GetWisdomState(userGuard, CurrentState.SelectedTypeId);
                userLevel = userGuard.Wisdom.Level;
            }

            // Assumes the level has at least one skill; with only one, the second id is 0, which
            // later selects the single-skill texts, e.g. Skills.Count 1 gives secondTypeId 0 and
            // the "ForOneMastery" description.
            var firstTypeId = level.Skills[0].Id;
            var secondTypeId = level.Skills.Count <= 1 ? 0 : level.Skills[1].Id;

            var lowestLevel = WisdomHelper.GetLowestLevel();
            var requiredUserLevel = wisdomSkillData.GetUserLevel(skillLevel);

            bool firstActive;
            bool secondActive;
            string description;
            string description2;

            switch (state)
            {
                // Locked marks both skills active so neither is singled out, and the second text
                // names only the required user level.
                case WisdomHelper.ResearchState.Locked:
                    firstActive = true;
                    secondActive = true;
                    description = localizer.Localize(secondTypeId <= 0
                        ? "popup-masteryPopup-lockedDescriptionForOneMastery"
                        : "popup-masteryPopup-lockedDescription");
                    description2 = localizer.Localize("popup-masteryPopup-levelIsNeeded", requiredUserLevel);
                    break;
                case WisdomHelper.ResearchState.NotResearched:
                    firstActive = firstTypeId == CurrentState.SelectedTypeId;
                    secondActive = secondTypeId == CurrentState.SelectedTypeId;
                    description = localizer.Localize(secondTypeId <= 0
                        ? "popup-masteryPopup-descriptionForOneMastery"
                        : "popup-masteryPopup-description");
                    // The buy offer appears only when the user's wisdom level is above the
                    // helper's lowest level, e.g. userLevel 3 with lowestLevel 2 gives
                    // "levelIsNeededOrBuy", while userLevel 2 gives "levelIsNeeded".
                    description2 = localizer.Localize(
                        userLevel > lowestLevel ?
                            "popup-masteryPopup-levelIsNeededOrBuy" : "popup-masteryPopup-levelIsNeeded",
                        requiredUserLevel);
                    break;
                case WisdomHelper.ResearchState.Researched:
                case WisdomHelper.ResearchState.Active:
                    // Returning here skips every property update below, so the properties keep
                    // their previous values while the popup closes.
                    ClosePopup();
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            IsAvailableToBuy.Set(state == WisdomHelper.ResearchState.NotResearched);

            FirstTypeId.Set(firstTypeId);
            SecondTypeId.Set(secondTypeId);
            IsFirstActive.Set(firstActive);
            IsSecondActive.Set(secondActive);

            // In the locked state every bonus row is built as inactive.
            Bonuses.Set(GetBonusesList(state == WisdomHelper.ResearchState.Locked));

            Price.Set((long)level.Price.GoldMoney);

            Title.Set(localizer.Localize("popup-masteryPopup-title"));
            Description.Set(description);
            Description2.Set(description2);
        }

        /// <summary>
        /// Flattens the bonuses of every skill in the selected skill's level, keeping skill order,
        /// and marks a bonus active only when allLocked is false and its skill is the selected one.
        /// The level lookup runs at once, but the Select lambdas, including the read of
        /// CurrentState, run only when the sequence is enumerated.
        /// </summary>
        private IEnumerable<WisdomBonusContext.State> GetBonusesList(bool allLocked)
        {
            var data = StaticData.Current.WisdomSkillsData;

            var skillLevel = data.GetSkillLevel(CurrentState.SelectedTypeId);
            var level = StaticData.Current.WisdomSkillsData.GetLevel(skillLevel);

            return level.Skills.SelectMany(skill =>
                skill.ProvidedBonuses.Select(
                    info => new WisdomBonusContext.State(info, !allLocked && skill.Id == CurrentState.SelectedTypeId)));
        }

        /// <summary>
        /// Runs only as the OK callback of the purchase confirmation.
        /// </summary>
        private void BuyCallback()
        {
            new BuyWisdomSkillCmd(CurrentState.SelectedTypeId)
                .Execute();
        }

        public void OnClick()
        {
            // An id of zero or below means nothing is selected, so no confirmation is shown.
            if (CurrentState.SelectedTypeId <= 0)
                return;

            // Math.Abs keeps the confirmed amount non-negative even if Price holds a negative
            // value.
            MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
            {
                DescriptionText = Localizer.Instance.Localize("popup-masteryPopup-purchaseConfirmation"),
                Price = Resources.FromType(ResourceTypeId.GoldMoney, Math.Abs(Price.Value)),
                OnOkCallback = BuyCallback,
            });
        }
    }
}
