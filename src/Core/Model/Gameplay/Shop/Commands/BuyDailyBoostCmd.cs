/*
 * Speeds up a daily quest that is in progress, paid with resources or a black market boost item.
 * Validate checks that the quest state exists, is in progress and belongs to the daily category,
 * plus affordability for resource purchases. With a boost item, PreEdit shifts both the start time
 * and the deadline earlier by the boost length when the new deadline stays in the future, and it
 * reschedules the quest notification. Otherwise PreEdit only cancels the notification. Undo
 * restores the times saved in PreEdit and schedules the notification for them.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;

namespace Assets.Core.Model.Gameplay.Shop.Commands
{
    public class BuyDailyBoostCmd : BuyBoostCmd
    {
        /// <summary>
        /// Saved in PreEdit. Undo restores them on the black market path and schedules the
        /// notification at the saved finish time on both paths.
        /// </summary>
        private DateTime _prevFinishTime;
        private DateTime _prevStartTime;

        private UserRef<QuestState> _dailyStateRef;

        public BuyDailyBoostCmd(UserRef<QuestState> dailyStateRef, int? blackMarketItemId = null)
            : base(blackMarketItemId)
        {
            _dailyStateRef = dailyStateRef;
        }

        protected override void FillInput(UserReadGuard user, Input input)
        {
            var dailyState = _dailyStateRef.Get(user);
            input.ObjectId = dailyState.QuestId;
            input.TypeId = BoostTypeId.DailyQuest;
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            base.Validate(user, input);

            var dailyState = _dailyStateRef.Get(user);

            if (dailyState == null)
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not found or not in progress");

            // Looked up by the state's QuestId to check the quest's category.
            Quest quest = user.Quests[dailyState.QuestId];
            
            if (dailyState.StateId != QuestStateId.InProgress
                || quest.CategoryId != QuestCategoryId.Daily)
                throw new ClientLogicException(ErrorCode.Boost_ObjectNotFoundOrNotConstructing, "Quest not found or not in progress");

            // Price exists only for resource purchases; see the base Validate.
            if (input.BlackMarketItemId == null && !user.Resources.IsEnough(input.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enought resources");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            var dailyState = _dailyStateRef.Get(user);
            // Both times are needed to save the previous values and to shift them.
            if (dailyState.TimeDeadline == null || dailyState.TimeStarted == null)
                throw new InvalidOperationException("deadline must be not null");

            _prevFinishTime = dailyState.TimeDeadline.Value;
            _prevStartTime = dailyState.TimeStarted.Value;

            if (input.BlackMarketItemId != null)
            {
                // Negative so that AddSeconds moves both times earlier by the boost length.
                var boostSeconds = -Item.BoostData.TimeSeconds;
                DateTime newFinishTime = dailyState.TimeDeadline.Value.AddSeconds(boostSeconds);
                DateTime newStartTime = dailyState.TimeStarted.Value.AddSeconds(boostSeconds);
                // Example: a deadline 3600 s after now and an 1800 s boost leaves it 1800 s ahead,
                // so the shifted times apply. A 3600 s boost lands exactly on now and falls
                // through to the cancel below with the times unchanged.
                if (newFinishTime > user.Normalization.Time)
                {
                    dailyState.TimeDeadline = newFinishTime;
                    dailyState.TimeStarted = newStartTime;
                    AppModel.LocalNotifications.ScheduleDailyQuest(dailyState.QuestId, newFinishTime);

                    base.PreEdit(user, input);
                    return;
                }
            }

            // Reached for resource purchases and for boosts that would land at now or earlier; the
            // quest times are not modified here.
            AppModel.LocalNotifications.CancelDailyQuest(dailyState.QuestId);

            base.PreEdit(user, input);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            var dailyState = _dailyStateRef.Get(user);
            if (dailyState.TimeDeadline == null)
                throw new InvalidOperationException("deadline must be not null");

            if (input.BlackMarketItemId != null)
            {
                // Only this path can have changed the times in PreEdit, so only this path writes
                // them back.
                dailyState.TimeDeadline = _prevFinishTime;
                dailyState.TimeStarted = _prevStartTime;
                AppModel.LocalNotifications.ScheduleDailyQuest(dailyState.QuestId, _prevFinishTime);
                return base.Undo(user, input);
            }

            AppModel.LocalNotifications.ScheduleDailyQuest(dailyState.QuestId, _prevFinishTime);

            return base.Undo(user, input);
        }
    }
}
