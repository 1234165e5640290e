/*
 * Fills the VIP level-up popup from a VipLevelInfo state. Set writes the level, the localized
 * texts and the autocomplete flag, and InitLevelBonuses builds the bonus rows. A row is added for
 * each bonus field with a positive value, in a fixed order. After them comes at most one
 * quest-autocomplete row, chosen from the two autocomplete flags, and last a chat row that is
 * always present. Each row's IconIndex is a StatisticsResource value cast to int.
 * VipStatusBonusItemContext later uses it to decide how the counter is shown.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.Views.Base.Controls.MainScene;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipLevelUpContext : PopupContext<VipLevelInfo>
    {
        public readonly StringProperty Text = new StringProperty();
        public readonly IntProperty Level = new IntProperty(-1);
        public readonly StringProperty LevelText = new StringProperty();
        public readonly ContextList<VipStatusBonusItemContext> Bonuses = new ContextList<VipStatusBonusItemContext>();
        public readonly BoolProperty AllowClose = new BoolProperty(false);
        public readonly BoolProperty IsOpenedOnSignIn = new BoolProperty(false);
        public readonly BoolProperty HasDailyQuestsAutoCompletion = new BoolProperty();

        public VipLevelUpContext()
        {
            
        }

        protected override void Set()
        {
            // If the main scene has no Sector module yet, the popup is marked as opened on
            // sign-in. Otherwise the flag keeps its false default.
            if (MainSceneView.Modules.Sector == null)
            {
                IsOpenedOnSignIn.Set(true);
            }

            Level.Set(CurrentState.Level);
            // The level number is passed as the argument of the localized "level" template.
            LevelText.Set(Localizer.Instance.Localize("forms-common-level", CurrentState.Level));
            // The template receives the points that were needed for the level, followed by the
            // level number.
            Text.Set(Localizer.Instance.Localize("popup-vipLevelUp-text", CurrentState.PointsToGet, CurrentState.Level));

            InitLevelBonuses(CurrentState);

            // True if either daily or alliance quest autocompletion is enabled for this level.
            HasDailyQuestsAutoCompletion.Set(CurrentState.DailyQuestAutoCompletionEnabled || CurrentState.AllianceQuestAutoCompletionEnabled);
        }

        private void InitLevelBonuses(VipLevelInfo levelInfo)
        {
            // The order of the Add calls below is the order in which the rows appear.
            var bonuseItems = new List<VipStatusBonusItemContext.Params>();

            // Each bonus block adds a row only for a positive value, so zero or negative bonuses
            // produce no row. The (int) casts narrow the values to the int field of the row
            // params, truncating toward zero any fractional part.
            if (levelInfo.CapacityBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Capacity,
                    BonusCounter = (int)levelInfo.CapacityBonus,
                    Explanation = "forms_formVipBonusItemControl_capacity"
                });
            }

            // The caravan bonus is assigned without a cast, unlike the other bonuses.
            if (levelInfo.CaravanCapacityBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Caravan,
                    BonusCounter = levelInfo.CaravanCapacityBonus,
                    Explanation = "forms_formVipBonusItemControl_caravan"
                });
            }

            if (levelInfo.TitaniteProductionAcceleration > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Titan,
                    BonusCounter = (int)levelInfo.TitaniteProductionAcceleration,
                    Explanation = "forms_formVipBonusItemControl_titanium"
                });
            }

            if (levelInfo.UraniumProductionAcceleration > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Uranium,
                    BonusCounter = (int)levelInfo.UraniumProductionAcceleration,
                    Explanation = "forms_formVipBonusItemControl_uranium"
                });
            }

            if (levelInfo.CreditsProductionAcceleration > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Credits,
                    BonusCounter = (int)levelInfo.CreditsProductionAcceleration,
                    Explanation = "forms_formVipBonusItemControl_credits"
                });
            }

            if (levelInfo.AttackBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Attack,
                    BonusCounter = (int)levelInfo.AttackBonus,
                    Explanation = "forms_formVipBonusItemControl_attack"
                });
            }

            if (levelInfo.DefenseBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Defence,
                    BonusCounter = (int)levelInfo.DefenseBonus,
                    Explanation = "forms_formVipBonusItemControl_defence"
                });
            }


            if (levelInfo.SpeedBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.Speed,
                    BonusCounter = (int)levelInfo.SpeedBonus,
                    Explanation = "forms_formVipBonusItemControl_speed"
                });
            }

            if (levelInfo.DynamicMineSpeedBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.DynamicMineSpeed,
                    BonusCounter = (int)levelInfo.DynamicMineSpeedBonus,
                    Explanation = "forms_formVipBonusItemControl_dynamicMineSpeed"
                });
            }

            // The quest-count bonuses are assigned directly. The item context shows these with a
            // "+" prefix rather than a percent sign.
            if (levelInfo.DailyQuestCountBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.DailyQuest,
                    BonusCounter = levelInfo.DailyQuestCountBonus,
                    Explanation = "forms_formVipBonusItemControl_dailyDailyQuestCount"
                });
            }

            if (levelInfo.AllianceQuestCountBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.AllianceQuest,
                    BonusCounter = levelInfo.AllianceQuestCountBonus,
                    Explanation = "forms_formVipBonusItemControl_dailyAllianceQuestCount"
                });
            }

            if (levelInfo.VipQuestCountBonus > 0)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.VipDailyQuest,
                    BonusCounter = levelInfo.VipQuestCountBonus,
                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestCount"
                });
            }

            // The two branches are exclusive. Daily autocompletion alone uses the plain text key.
            // Daily together with alliance uses the "_ally" key. Alliance alone, or neither, adds
            // no row. The counter is 0 because the item context hides the counter for this icon.
            if (levelInfo.DailyQuestAutoCompletionEnabled && !levelInfo.AllianceQuestAutoCompletionEnabled)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.AutoRepairVip,
                    BonusCounter = 0,
                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete"
                });
            }
            else if (levelInfo.DailyQuestAutoCompletionEnabled && levelInfo.AllianceQuestAutoCompletionEnabled)
            {
                bonuseItems.Add(new VipStatusBonusItemContext.Params
                {
                    IconIndex = (int)StatisticsResource.AutoRepairVip,
                    BonusCounter = 0,
                    Explanation = "forms_formVipBonusItemControl_dailyVipQuestAutocomplete_ally"
                });
            }

            // The chat row is added at every level and always comes last. Its counter is hidden by
            // the item context.
            bonuseItems.Add(new VipStatusBonusItemContext.Params
            {
                IconIndex = (int)StatisticsResource.Chat,
                BonusCounter = 0,
                Explanation = "forms_formVipBonusItemControl_chat"
            });

            // The finished list is handed to Bonuses in one call.
            Bonuses.Set(bonuseItems);
        }

        public void ExplanationVipStatusCurrentLevelClickHandler()
        {
            // The popup is closed before the explanation form opens, and the form opens with its
            // bonuses section expanded.
            ClosePopup();

            AppViewModel.Forms.Open(FormType.VipStatusExplanationForm, new VipStatusExplanationContext.State
            {
                BonusesOpen = true
            });
        }
    }
}
