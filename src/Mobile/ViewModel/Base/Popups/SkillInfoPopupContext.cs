/*
 * Drives the popup that shows one skill tree element: icon, name, level, current and next bonus,
 * upgrade time, unmet prerequisites and the research or upgrade button. Refresh rebuilds every
 * property from the user's skill and the static skill type whenever the context is dirty. While
 * the shown skill is under construction, Subscribe turns on normalized ticks, so
 * RefreshOnNormalized counts the remaining time down. When the construction ends, it forces a full
 * refresh. OnClick either sends the user to the black market when they have no skill points or
 * starts the improve command.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Skills.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    internal class SkillInfoPopupContext : PopupContextRefreshable<Core.Model.Gameplay.Static.Data.TreeElement>
    {
        #region Public properties

        public readonly IntProperty SkillIconIndex = new IntProperty();
        public readonly IntProperty SkillStateId = new IntProperty();
        public readonly StringProperty Name = new StringProperty();
        public readonly BoolProperty IsMovementSpeed = new BoolProperty();
        public readonly BoolProperty IsAvailable = new BoolProperty();

        public readonly StringProperty Level = new StringProperty();
        public readonly BoolProperty IsDeveloped = new BoolProperty();
        public readonly BoolProperty ShowCurrentLevelInfo = new BoolProperty();
        public readonly BoolProperty ShowNextLevelInfo = new BoolProperty();
        public readonly BoolProperty ShowDuration = new BoolProperty();
        public readonly StringProperty CurrentBonusLabelText = new StringProperty();
        public readonly StringProperty CurrentBonus = new StringProperty();
        public readonly StringProperty AdditionalDescription = new StringProperty();

        public readonly StringProperty NextLevelBonusLabelText = new StringProperty();
        public readonly StringProperty NextLevelBonus = new StringProperty();

        public readonly StringProperty TimeLabelText = new StringProperty();
        public readonly StringProperty Time = new StringProperty();

        public readonly StringProperty ButtonText = new StringProperty();
        public readonly BoolProperty ShowButton = new BoolProperty();


        public readonly StringProperty RequiredLabelText = new StringProperty();
        public readonly StringProperty Required = new StringProperty();
        public readonly BoolProperty ShowRequired = new BoolProperty();

        public readonly BoolProperty IsEchelon = new BoolProperty();
        public readonly BoolProperty IsMaxLevel = new BoolProperty();
        #endregion

        #region Init

        public SkillInfoPopupContext()
        {

        }

        #endregion

        #region Event handlers

        #endregion

        #region IDataContext implementation

        /// <summary>
        /// Per-tick updates are enabled only if the shown skill is already under construction when
        /// subscribing. An idle or undeveloped skill gets no timer ticks.
        /// </summary>
        protected override void Subscribe(UserReadGuard user)
        {
            var skill = user.Skills[CurrentState.TypeId];

            if (skill != null && skill.ConstructionInfo.IsInProgress)
            {
                Subscriber.EnableOnNormalized(user);
            }
        }

        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var skill = user.Skills[CurrentState.TypeId];
            // The countdown needs all three: a developed skill, a construction in progress and a
            // known remaining time.
            if (skill != null && skill.ConstructionInfo.IsInProgress && skill.ConstructionInfo.LeftTime.HasValue)
            {
                Time.Set(FormatHelper.GetDateTimeString(skill.ConstructionInfo.LeftTime.Value, DateFormatModes.Short));
            }
            else
            {
                // The construction finished or lost its time, so the whole popup is rebuilt and
                // resubscribed. The next Subscribe then sees no construction in progress and stops
                // the ticks.
                MarkAsDirtyAndResubscribe();
            }
        }

        /// <summary>
        /// The user skill is null while the skill is not yet researched. Each such case is treated
        /// as level 0, which switches the texts to research wording and hides the max-level flag.
        /// </summary>
        protected override void Refresh(UserReadGuard user)
        {
            var userSkill = user.Skills[CurrentState.TypeId];
            var skillType = StaticData.Current.SkillData.GetSkillType(CurrentState.TypeId);

            IsDeveloped.Set(userSkill != null);
            int imageId;
            // Only a numeric icon URL updates the icon index. Otherwise the previous index stays.
            if (int.TryParse(skillType.IconUrl, out imageId))
                SkillIconIndex.Set(imageId);
            Name.Set(skillType.Name);

            // The second number is the count of level infos, not an index. For example, a user
            // skill at level 2 whose type has 5 level infos is shown as level 2 of 5.
            var level = userSkill == null ? 0 : userSkill.ConstructionInfo.Level;
            var maxLevelIndex = skillType.LevelInfos.Length;

            Level.Set(Localizer.Instance.Localize("forms-techInfo-level", level, maxLevelIndex));
            IsMaxLevel.Set(userSkill != null && userSkill.IsMaxLevel);
            // True when the skill has at least one level. It selects the
            // upgrade wording over the research wording.
            var hasLevel = level > 0;

            IsEchelon.Set(CurrentState.Echelon != null);
            CurrentBonusLabelText.Set(SkillsHelper.GetCurrentBonusText(skillType, level, IsEchelon));
            CurrentBonus.Set(SkillsHelper.GetCurrentBonusValue(skillType, level));
            AdditionalDescription.Set(SkillsHelper.GetAdditionalDescription(skillType, level));

            NextLevelBonusLabelText.Set(SkillsHelper.GetNextLevelBonusText(skillType, level, IsEchelon));
            NextLevelBonus.Set(SkillsHelper.GetNextLevelBonusValue(skillType, level));

            TimeLabelText.SetLocalizedValue(hasLevel ? "popup-skillInfo-upgradeTime" : "popup-skillInfo-researchTime");
            Time.Set(SkillsHelper.GetUpgradeTime(userSkill, skillType, level));

            SetRequirmentsData(user, skillType);

            ButtonText.SetLocalizedValue(hasLevel ? "popup-skillInfo-upgrade" : "popup-skillInfo-research");

            // The button needs the skill to be available, this skill to be idle, and no skill at
            // all to be under construction. A null skill list counts as nothing in progress.
            var notInProgress = userSkill == null || !userSkill.ConstructionInfo.IsInProgress;
            var skillsForProgressCheck = user.Skills.Get();
            bool noneInProgress = skillsForProgressCheck == null || !skillsForProgressCheck.Any(s => s.ConstructionInfo.IsInProgress);
            ShowButton.Set(SkillsHelper.IsAvailable(user, skillType, userSkill) && notInProgress && noneInProgress);
            IsMovementSpeed.Set(skillType.EffectTypeId == SkillEffectTypeId.TroopsMovementSpeed);
            // A skill at its last level still shows as available. For example, level 5 with 5
            // level infos is true even when the helper reports the skill as not available.
            IsAvailable.Set(SkillsHelper.IsAvailable(user, skillType, userSkill) || level == maxLevelIndex);
        }

        /// <summary>
        /// Lists only the prerequisites the user has not met yet, joined with commas. When there
        /// are none, ShowRequired is false and Required keeps its previous text.
        /// </summary>
        private void SetRequirmentsData(UserReadGuard user, SkillType skillType)
        {
            if (skillType.RequiredSkills != null)
            {
                var skillData = StaticData.Current.SkillData;
                var lz = Localizer.Instance;
                var requirements = skillType.RequiredSkills.Where(
                    req =>
                    {
                        var skill = user.Skills[req.SkillTypeId];
                        // A requirement is unmet if the user lacks the skill or has too low a
                        // level. For example, having level 2 against a required level 3 lists it
                        // as the name plus the localized short level 3.
                        return skill == null || skill.ConstructionInfo.Level < req.RequiredLevel;
                    })
                    .Select(req => string.Format("{0} {1}", skillData.GetSkillType(req.SkillTypeId).Name, lz.Localize("popup-skillInfo-shortLevel", req.RequiredLevel)))
                    .ToArray();

                ShowRequired.Set(requirements.Length > 0);
                if (!ShowRequired)
                    return;
                Required.Set(string.Join(", ", requirements));
            }
            else
            {
                ShowRequired.Set(false);
            }
        }

        #endregion

        /// <summary>
        /// The skill points are read in their own using block, so the read guard is released before
        /// popups and dialogs change.
        /// </summary>
        public void OnClick()
        {
            var skillPoints = 0;
            using (var user = AppModel.ReadUserOrUseCurrent())
                skillPoints = user.Skills.Points;
            AppViewModel.Popups.Close(PopupType.SkillInfoPopup);
            // Zero or negative points open a message box instead of improving. Only a Yes answer
            // opens the black market on the proto crystals category, and the black market header
            // text is passed as the button label.
            if (skillPoints <= 0)
            {
                string colorButton = Localizer.Instance.Localize("forms-blackMarket-header");
                AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance
                        .Localize("Skill_NotEnoughSkillPoints"), DialogResult.Yes, true,
                    result =>
                    {
                        if (result != DialogResult.Yes) return;
                        AppViewModel.Forms
                            .Open(FormType.BlackMarketForm,
                                new BlackMarketBaseContext.State(Categories.ProtoCrystals));
                    }, null, colorButton);
            }
            else
            {
                // The command is built for the type id of the current state. Its starting callback
                // closes the skill popup once more.
                var improveCmd = new ImproveSkillCmd(CurrentState.TypeId)
                    .IfStarting(cmd =>
                    {
                        AppViewModel.Popups.Close(PopupType.SkillInfoPopup);
                    });
                improveCmd.Execute();
            }
        }
    }
}
