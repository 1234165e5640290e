/*
 * Sends a purchase of an alliance resource pack to the server, paid with the user's own resources.
 * Validate rejects the request unless all of these hold: the user is in an alliance, the alliance
 * has a city and is not being deleted, static data holds a pack for exactly this price and type,
 * and the user can afford it. PreEdit charges the price locally before the server answers. Edit
 * corrects that charge to the amount the server reports, and Undo gives the full price back.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
    public class BuyAllianceResourcePackCmd : UserEditCmd<BuyAllianceResourcePackCmd.Input, Resources>
    {
        public BuyAllianceResourcePackCmd(Resources price, AllianceResourcePackType type)
        {
            const string cmdName = "BuyAllianceResourcePack";

            // The pack type travels as its int value, and the price is carried in the input
            // itself, so Validate and the request use the same figure.
            var input = new Input
            {
                Price = price,
                Type = (int)type
            };

            Init(cmdName, input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Alliance.HasAlliance)
                throw new ClientLogicException(ErrorCode.Alliance_UserIsNotAllianceMember, "Not in alliance");

            if (!user.Alliance.City.HasAllianceCity)
                throw new ClientLogicException(ErrorCode.AllianceCity_AllianceHasNoCity,
                    "No alliance city discovered");

            if (user.Alliance.DeletionInProgress)
                throw new ClientLogicException(ErrorCode.Alliance_Deleted, "Alliance city is deleting");

            // A pack is matched on both price and type, so a price that doesn't fit any configured
            // pack of this type is rejected even when the type exists.
            var resourcePack = StaticData.Current.AllianceCityData.GetResourcePack(input.Price, input.Type);
            if (resourcePack == null)
                throw new ClientLogicException(ErrorCode.AllianceCity_ResourcePackNotFound, "Resource pack not found");

            if (!user.Resources.IsEnough(input.Price))
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Substract(input.Price);
        }

        protected override void Edit(UserEditGuard user, Input input, Resources output)
        {
            // output is the price the server actually took. Example: a local charge of 50 against
            // a server charge of 40 gives 10 back, for a net charge of 40. If the server took
            // more, the added difference is negative.
            if (output.NotEquals(input.Price))
            {
                user.Resources.Add(input.Price.Substract(output));
            }
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            // Returns exactly the amount PreEdit took.
            user.Resources.Add(input.Price);
            return false;
        }

        public class Input
        {
            [Json("r")]
            public Resources Price;
            
            [Json("t")]
            public int Type;
        }
    }
}
