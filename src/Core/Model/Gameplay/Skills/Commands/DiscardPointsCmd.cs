/*
 * Discard variant paid in resources: Validate fixes the price, PreEdit deducts it, Edit corrects
 * for the price in the Output, and Undo refunds it.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Json;

namespace Assets.Core.Model.Gameplay.Skills.Commands
{
    public class DiscardPointsCmd : BaseDiscardPointsCmd<DiscardPointsCmd.Output>
    {
        Resources _price;

        public DiscardPointsCmd(Dictionary<int, int> pointsBySkillTypeId)
            :base("DiscardPoints", pointsBySkillTypeId)
        { }

        protected override void Validate(UserReadGuard user, Input input)
        {
            // Stored here so PreEdit and Undo charge and refund the same amount.
            _price = user.Skills.GetDiscardPrice();
            if (!user.Resources.IsEnough(_price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources to pay for points discard");
            base.Validate(user, input);
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_price);
            base.PreEdit(user, input);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // Adds back _price minus the reported price when they differ; e.g. 100 charged locally
            // and 80 reported refunds 20.
            if (_price.NotEquals(output.Price))
                user.Resources.Add(_price.Substract(output.Price));
            base.Edit(user, input, output);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Refunds the locally charged _price, not the reported one.
            user.Resources.Add(_price);
            return base.Undo(user, input);
        }

        public class Output
        {
            [JsonAttribute("p")] public Resources Price;
        }
    }
}
