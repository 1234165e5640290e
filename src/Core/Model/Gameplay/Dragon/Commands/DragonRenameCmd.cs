/*
 * Renames the dragon, charging the configured gold price for each rename after the first. Validate
 * checks the name and funds and records the price. PreEdit applies the change and saves the
 * previous name, and Undo reverses both. Because PreEdit and Undo read fields set by earlier steps
 * on the same instance, Validate must run before PreEdit, and PreEdit before Undo.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;
using Void = Assets.Core.Model.Network.GameServer.Void;

namespace Assets.Core.Model.Gameplay.Dragon.Commands
{
    public class DragonRenameCmd : UserEditCmd<DragonRenameCmd.Input, Void>
    {
        private Resources _price;
        private string _oldName;

        public DragonRenameCmd(string newName)
        {
            Init("RenameDragon", new Input { Name = newName });
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (string.IsNullOrEmpty(input.Name)) throw new ClientLogicException(ErrorCode.Dragon_InvalidName, "Invalid dragon name");
            // A RenameCount of 0 leaves _price null, so the first rename is free; from a count of
            // 1 on, the price is checked here and charged in PreEdit.
            if (user.Dragon.RenameCount > 0)
            {
                _price = Resources.FromGoldMoney(AppModel.Settings.Features.Dragon.RenamePrice);
                if (!user.Resources.IsEnough(_price))
                    throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough money to rename dragon");
            }
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _oldName = user.Dragon.Name;
            user.Dragon.Name = input.Name;
            user.Dragon.RenameCount++;
            if (_price != null) user.Resources.Substract(_price);
            user.Dragon.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Restores the name saved in PreEdit, and refunds the price only when one was taken.
            user.Dragon.Name = _oldName;
            user.Dragon.RenameCount--;
            if (_price != null) user.Resources.Add(_price);
            user.Dragon.OnChanged.Enqueue();
            return false;
        }

        public class Input
        {
            [Json.JsonAttribute("n")]
            public string Name;
        }
    }
}
