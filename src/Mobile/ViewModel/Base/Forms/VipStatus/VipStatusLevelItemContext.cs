/*
 * Holds one VIP level row. Set fills the display values from the level's static info and the
 * player's level and points. A click toggles the bonus panel, then reports the level to the owning
 * form's callback.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.VipStatus
{
    public class VipStatusLevelItemContext : SimpleContext, ISettableContext<VipStatusLevelItemContext.Params>
    {
        public readonly Property<VipLevelInfo> LevelInfo = new Property<VipLevelInfo>();
        public readonly BoolProperty CurrentLevel = new BoolProperty();
        public readonly BoolProperty ShowBonuses = new BoolProperty();
        public readonly IntProperty Level = new IntProperty(-1);
        public readonly IntProperty AchievedLevel = new IntProperty();
        public readonly StringProperty LevelWithPoints = new StringProperty();
        public readonly StringProperty NotEnoughPoints = new StringProperty();
        public readonly BoolProperty HasDailyQuestsAutoCompletion = new BoolProperty();
        public Action<int> CallbackHandler;
        private int _currentLevel;
        private int _points;

        public struct Params
        {
            public VipLevelInfo LevleInfo;
            public int CurrentLevel;
            public int Points;
            public bool ShowBonuses;
            public Action<int> CallbackHandler;
        }
        
        public void Set(Params data)
        {
            LevelInfo.Set(data.LevleInfo);
            _currentLevel = data.CurrentLevel;
            _points = data.Points;
            ShowBonuses.Set(data.ShowBonuses);
            CallbackHandler = data.CallbackHandler;

            Level.Set(data.LevleInfo.Level);
            LevelWithPoints.Set(Localizer.Instance.Localize("forms-vipStatus-bonusInfo-levelTilteLabel", data.LevleInfo.PointsToGet));

            CurrentLevel.Set(data.LevleInfo.Level == _currentLevel);
            // 1 when the row's level is at or below the player's level, 0 when it is above.
            AchievedLevel.Set(data.LevleInfo.Level > _currentLevel ? 0 : 1);

            // Points still missing: with 150 points and a level needing 200, diffPoints is -50 and
            // the label shows 50; at 200 or more the label is empty.
            var diffPoints = _points - data.LevleInfo.PointsToGet;
            if (diffPoints < 0)
                NotEnoughPoints.Set(Localizer.Instance.Localize("forms-vipStatus-bonusInfo-leftPointsToAchieveLevel", Math.Abs(diffPoints)));
            else
                NotEnoughPoints.Set(string.Empty);

            // Set if either daily or alliance quest auto-completion is enabled at this level.
            HasDailyQuestsAutoCompletion.Set(data.LevleInfo.DailyQuestAutoCompletionEnabled || data.LevleInfo.AllianceQuestAutoCompletionEnabled);
        }

        protected override void OnDisabled()
        {
            // Collapses the bonus panel whenever the row is disabled, so a disabled row does not
            // keep its panel open.
            ShowBonuses.Set(false);
        }

        public void OnItemClickHandler()
        {
            // Toggles first, so the callback runs after the new state is set; the owner then
            // collapses the other open rows.
            ShowBonuses.Set(!ShowBonuses);

            if (CallbackHandler != null)
                CallbackHandler(LevelInfo.Value.Level);
        }
    }
}
