/*
 * Discard variant paid with a black-market item, except that the user's first discard (counter
 * still 0) costs nothing. Validate decides whether the discard is free, and PreEdit removes one
 * item locally. Edit reconciles that local removal with the item named in the returned Output, and
 * Undo puts the item back.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Json;

namespace Assets.Core.Model.Gameplay.Skills.Commands
{
    public class DiscardPointsByItemCmd : BaseDiscardPointsCmd<DiscardPointsByItemCmd.Output>
    {
        private const int SkillPointsDiscardItemId = 1500;

        /// <summary>
        /// Set in Validate from the discard counter before any change, then read by every later
        /// step.
        /// </summary>
        private bool _isFreeDiscard;
        private UserBmiData _item;

        public DiscardPointsByItemCmd(Dictionary<int, int> pointsBySkillTypeId)
            : base("DiscardPointsByItem", pointsBySkillTypeId)
        { }

        protected override void Validate(UserReadGuard user, Input input)
        {
            _isFreeDiscard = user.Skills.PointDiscardsCount == 0;
            if (!_isFreeDiscard && !user.BlackMarket.HasItems(SkillPointsDiscardItemId))
                throw new ClientLogicException(ErrorCode.Skill_NoDiscardItemFound, "You have no item for skill point discard");
            base.Validate(user, input);
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            if (!_isFreeDiscard)
                _item = user.BlackMarket.RemoveActiveItem(SkillPointsDiscardItemId);

            base.PreEdit(user, input);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Three mismatches are handled: nothing removed locally but one reported, removed
            // locally but none reported, or two different items; when both match, nothing changes.
            if (_item == null && output.RemovedItem != null)
                user.BlackMarket.RemoveActiveItem(output.RemovedItem);

            if (_item != null && output.RemovedItem == null)
                user.BlackMarket.AddItem(_item);

            if (_item != null && output.RemovedItem != null && !_item.Equals(output.RemovedItem))
            {
                user.BlackMarket.AddItem(_item);
                user.BlackMarket.RemoveActiveItem(output.RemovedItem);
            }

            base.Edit(user, input, output);
            // Shown after the base edit, both here and on a full user refresh, and only for paid
            // discards.
            EnqueueNotification(user);
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, Input input, Output output)
        {
            base.EditOnFullUserRefresh(user, input, output);
            EnqueueNotification(user);
        }

        private void EnqueueNotification(UserEditGuard user)
        {
            if (!_isFreeDiscard)
            {
                var bmiType = StaticData.Current.BlackMarketData.GetType(BlackMarketItemId.SkillPointsDiscard);
                user.Notifications.ItemActivated(bmiType, false);
            }

        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            if (!_isFreeDiscard)
            {
                // Returns the exact item instance taken in PreEdit before the base restores levels
                // and points.
                user.BlackMarket.AddItem(_item);
            }
            return base.Undo(user, input);
        }

        public class Output
        {
            [JsonAttribute("ri")]
            public UserBmiData RemovedItem;
        }
    }
}
