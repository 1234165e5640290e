/*
 * Builds the display state of a popup for one alliance achievement from the static achievement
 * data and from the level, progress value and claim permission passed in State. Refresh decides
 * which sections are visible: progress, current reward, next reward and personal reward. It then
 * fills their texts, with SetAllianceBonuses and SetPersonalBonuses turning a bonus record into
 * localized multi-line text. GetReward sends the apply-bonus command and shows an overlay while it
 * runs. On success it invokes the caller's callback and marks the context dirty.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using System.Globalization;

namespace Assets.Mobile.ViewModel.Base.Popups
{   
    public class AllianceAchievementPopupContext : PopupContextRefreshable<AllianceAchievementPopupContext.State>
    {
        /// <summary>
        /// Input for the popup. Level 0 means no level has been reached yet, and Value is the raw
        /// progress that is compared against the next level's target value. ApplyBonusCallback may
        /// be null and runs only after a successful claim.
        /// </summary>
        public class State
        {
            public long AllianceId = 0;
            public bool UserCanTakeBonus = false;
            public long Value = 0;
            public int Level = 0;
            public AllianceAchievementTypeId AchievementTypeId;
            public Action ApplyBonusCallback;
        }

        public readonly BoolProperty ShowRewardButton = new BoolProperty();
        public readonly BoolProperty AchivementFullyCompleted = new BoolProperty();
        public readonly BoolProperty ShowProgress = new BoolProperty();
        public readonly BoolProperty ShowCurrentReward = new BoolProperty();
        public readonly BoolProperty ShowNextCommonReward = new BoolProperty();
        public readonly BoolProperty ShowPersonalReward = new BoolProperty();
        /// <summary>
        /// True while the apply-bonus command is running. GetReward ignores clicks while it is set,
        /// so the command cannot be sent twice at once.
        /// </summary>
        public readonly BoolProperty ShowOverlay = new BoolProperty(false);
        public readonly StringProperty Title = new StringProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty LevelText = new StringProperty();
        public readonly StringProperty CommonRewardCurrent = new StringProperty();
        public readonly StringProperty CommonRewardNext = new StringProperty();
        public readonly StringProperty PersonalReward = new StringProperty();
        public readonly StringProperty ProgressTitle = new StringProperty();
        public readonly StringProperty ProgressText = new StringProperty();
        public readonly FloatProperty ProgressValue = new FloatProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();

        public AllianceAchievementPopupContext()
        {
        }

        protected override void Refresh(UserReadGuard user)
        {
            // A missing type throws instead of showing an empty popup, because every later step
            // reads its level table and texts.
            var achievementType = StaticData.Current.AllianceData.AchievementTypes.FirstOrDefault(at => at.TypeId == CurrentState.AchievementTypeId);
            if (achievementType == null) throw new InvalidOperationException("Cannot find achievement for typeId = " + CurrentState.AchievementTypeId);

            // The number of level entries is also the highest level, so levels run from 1 to
            // maxLevel. For example, with 5 entries a Level of 5 sets AchivementFullyCompleted.
            var maxLevel = achievementType.LevelInfos.Length;
            var currentLevel = CurrentState.Level;
            var typeId = achievementType.TypeId;
            var currentValue = CurrentState.Value;

            Title.Set(achievementType.TextName);
            Level.Set(currentLevel);
            TypeId.Set((int)typeId);
            LevelText.Set(String.Format("{0} {1}/{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-achievementLevel"), currentLevel, maxLevel));
            AchivementFullyCompleted.Set(currentLevel == maxLevel);

            // Level 0 is mapped to 1 so the lookup stays in range. At Level 0 no current reward is
            // shown, and the not-completed branch replaces this record with level 1 anyway.
            var levelInfo = achievementType.GetLevelInfo(currentLevel == 0 ? 1 : currentLevel);
            var bonusInfo = AllianceAchievementHelper.GetActiveBonus(user, typeId);
            // The personal reward appears only when the caller allows claiming and an active bonus
            // exists for this type. The progress bar is hidden while the personal reward shows and
            // once the achievement is complete.
            ShowPersonalReward.Set(CurrentState.UserCanTakeBonus && bonusInfo != null);
            ShowProgress.Set(!ShowPersonalReward.Value && !AchivementFullyCompleted.Value);

            if (ShowPersonalReward)
            {
                SetPersonalBonuses(bonusInfo);
            }
            // The claim button is visible exactly when the personal reward section is.
            ShowRewardButton.Set(ShowPersonalReward.Value);
            ShowCurrentReward.Set(currentLevel != 0);
            ShowNextCommonReward.Set(!AchivementFullyCompleted.Value);

            if (ShowCurrentReward)
            {
                SetAllianceBonuses(levelInfo.BonusInfo, true);
            }
            // From here on, levelInfo means the target level: the next level while the achievement
            // is incomplete, or the current final level once it is complete. The progress display
            // and the last SetAllianceBonuses call both read it.
            if (!AchivementFullyCompleted)
            {
                levelInfo = achievementType.GetLevelInfo(currentLevel + 1);
                // The goal value is formatted with the invariant culture rather than the current
                // one before it goes into the TextGoal template.
                var valueStr = levelInfo.Value.ToString(CultureInfo.InvariantCulture);
                DescriptionText.Set(String.Format(achievementType.TextGoal, valueStr));
            }
            else
            {
                // This branch runs only when the achievement is complete, so the TextCompleted
                // template with the final level's value is the one used.
                DescriptionText.Set(AchivementFullyCompleted.Value ? String.Format(achievementType.TextCompleted, levelInfo.Value) : String.Format(achievementType.TextGoal, levelInfo.Value));
            }
            if (ShowProgress.Value)
            {
                ProgressTitle.Set(String.Format("{0}/{1}", currentValue, levelInfo.Value));
                // Progress is a fraction of the next level's target. For example, a Value of 30
                // against a target of 120 gives the title "30/120" and 0.25. A zero value gives 0
                // without dividing.
                ProgressValue.Set(currentValue == 0 ? 0 : (float) currentValue/levelInfo.Value);
                ProgressText.Set(achievementType.TextProgress.Value);
            }
            // While the achievement is incomplete, this writes the next level's bonus into
            // CommonRewardNext. Once complete, ShowNextCommonReward is false, so it writes the
            // final level's bonus into CommonRewardCurrent, the same text the earlier call
            // produced.
            SetAllianceBonuses(levelInfo.BonusInfo, !ShowNextCommonReward);
        }

        /// <summary>
        /// Builds one localized line per positive bonus field and writes the block, under a
        /// current-reward or common-reward caption, into CommonRewardCurrent when current is true
        /// and into CommonRewardNext otherwise.
        /// </summary>
        private void SetAllianceBonuses(AlianceAchievementBonusInfo bonusInfo, bool current)
        {
            var sb = new StringBuilder();
            if (bonusInfo.BonusAllianceRatingK > 0)
            {
                // The rating coefficient is multiplied by 100 before formatting, so 0.05 is shown
                // as 5.
                sb.AppendLine(String.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-allianceRating"), bonusInfo.BonusAllianceRatingK*100));
            }
            if (bonusInfo.AntigenBonus > 0)
            {
                sb.AppendLine(String.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-antigenBonus"), bonusInfo.AntigenBonus));
            }
            if (bonusInfo.AttackBonus > 0)
            {
                sb.AppendLine(String.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-attackBonus"), bonusInfo.AttackBonus));
            }
            if (bonusInfo.DefenseBonus > 0)
            {
                sb.AppendLine(String.Format(Localizer.Instance.Localize("controls-allianceAchievementBonus-defenseBonus"), bonusInfo.DefenseBonus));
            }
            if (bonusInfo.InfluencePoints > 0)
            {
                // Influence points go through AllianceInfoHelper's conversion before display, with
                // the localized label placed in front.
                sb.AppendLine(String.Format("{0} {1}", Localizer.Instance.Localize("controls-allianceInfoControl-influenceText"), AllianceInfoHelper.ConvertAchievementInfluencePoints(bonusInfo.InfluencePoints)));
            }
            // When there is no positive bonus, nothing is written, and the target property keeps
            // whatever text it already held.
            if (sb.Length == 0)
            {
                return;
            }
            if (current)
            {
                CommonRewardCurrent.Set(string.Format("{0}{1}{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-currentReward"), Environment.NewLine, sb));   
            }
            else
            {
                CommonRewardNext.Set(string.Format("{0}{1}{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-commonReward"), Environment.NewLine, sb));     
            }
        }

        /// <summary>
        /// Lists skill points when they are nonzero, including negative values, and one line per
        /// troop type. For example, a count of 10 is passed to the localized template as "10"
        /// followed by the type's name. PersonalReward is left unchanged if nothing is listed.
        /// </summary>
        private void SetPersonalBonuses(AlianceAchievementBonusInfo bonusInfo)
        {
            var sb = new StringBuilder();
            if (bonusInfo.BonusUserSkillPoints != 0)
            {
                sb.AppendLine(Localizer.Instance.Localize("controls-allianceAchievementBonus-skillPointForUser", bonusInfo.BonusUserSkillPoints));
            }
            if (bonusInfo.BonusUserTroops != null)
            {
                foreach (var pair in bonusInfo.BonusUserTroops.CountByType)
                {
                    // Each troop key is a static object type id, resolved here only to get its
                    // display name.
                    var objectType = StaticData.GetObjectType(pair.Key);
                    sb.AppendLine(Localizer.Instance.Localize("controls-allianceAchievementBonus-userTroopsBonus", pair.Value + " " + objectType.Name));
                }
            }
            if (sb.Length != 0)
            {
                PersonalReward.Set(String.Format("{0}{1}{2}", Localizer.Instance.Localize("controls-allianceAchievementPopup-personalReward"), Environment.NewLine, sb));
            }
        }

        /// <summary>
        /// Claims the personal bonus for the achievement type in State. It returns at once if a
        /// claim is already in progress.
        /// </summary>
        public void GetReward()
        {
            if (ShowOverlay) return;
            var cmd = new AllianceAchievementApplyBonusCmd(CurrentState.AchievementTypeId);
            // IfStarting shows the overlay. IfOk runs the caller's callback before marking the
            // context dirty. IfFinished hides the overlay again.
            cmd.IfStarting(cmd1 => ShowOverlay.Set(true))
                .IfOk(cmd1 =>
                          {
                              if (CurrentState.ApplyBonusCallback != null)
                              {
                                  CurrentState.ApplyBonusCallback();
                              }
                              MarkAsDirty();                            
                          })
                .IfFinished(cmd1 => ShowOverlay.Set(false))
                .Execute();

        }
    }
}
