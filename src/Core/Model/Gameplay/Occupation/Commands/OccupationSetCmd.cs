/*
 * Sets which resource, titanite or uranium, an occupied user yields, or occupies a new user with
 * that resource. Validate allows only those two types, enforces the occupied-users limit for ids
 * not yet present, rejects a repeat of the current type and saves the previous type. PreEdit
 * changes the type of an existing record at once, Edit adds the server-returned record through
 * AddOccupiedUser, and Undo writes the saved type back.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation.Commands
{
    public class OccupationSetCmd : UserEditCmd<OccupationSetCmd.Input, OccupationSetCmd.Output>
    {
        private ResourceTypeId _prevResourceTypeId;

        public OccupationSetCmd(long userId, ResourceTypeId resourceTypeId)
        {
            var input = new Input {UserId = userId, ResourceTypeId = resourceTypeId};
            Init(@"Occupation.Set", input);
        }

        protected override void Validate(UserReadGuard user, Input input)
        {
            if (input.ResourceTypeId != ResourceTypeId.Titanite && input.ResourceTypeId != ResourceTypeId.Uranium)
            {
                throw new ClientLogicException(ErrorCode.Occupation_WrongResourceTypeIdToCollect, "Only uranium or titanite can be collected");
            }

            // With no data or an empty list there is nothing to compare, so neither the limit nor
            // the duplicate check runs.
            if (!user.Occupation.HasData || !user.Occupation.UserOccupationInfos.Any())
            {
                return;
            }

            var occupationInfo = user.Occupation.GetUserOccupationInfoById(input.UserId);
            // A new id is refused only when the limit is reached; an id that already has a record
            // passes this check at any count.
            if (occupationInfo == null && user.Occupation.IsOccupiedUsersLimitReached)
            {
                throw new ClientLogicException(ErrorCode.Occupation_OccupiedUsersLimitReached, "Occupied users limit reached");
            }

            if (occupationInfo == null)
            {
                return;
            }

            if (occupationInfo.ResourceTypeId == input.ResourceTypeId)
            {
                throw new ClientLogicException(ErrorCode.Occupation_UserIsAlreadyOccupied, "User is already occupied");
            }
            
            // Set only for an existing record. For a new user the field keeps its default value,
            // and PreEdit finds no record to change.
            _prevResourceTypeId = occupationInfo.ResourceTypeId;
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            UpdateUserOccupationResources(user, input.UserId, input.ResourceTypeId);
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            user.Occupation.AddOccupiedUser(user, output.UserOccupationInfo);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            UpdateUserOccupationResources(user, input.UserId, _prevResourceTypeId);
            return false;
        }

        /// <summary>
        /// A missing record is a silent no-op that also skips the OnChanged notification.
        /// </summary>
        private static void UpdateUserOccupationResources(UserEditGuard user, long userId, ResourceTypeId resourceTypeId)
        {
            var removedUser = user.Occupation.GetUserOccupationInfoById(userId);
            if (removedUser == null)
            {
                return;
            }
            removedUser.ResourceTypeId = resourceTypeId;
            user.Occupation.OnChanged.Enqueue();
        }


        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;

            [JsonAttribute("r")]
            public ResourceTypeId ResourceTypeId;
        }

        public class Output
        {
            [JsonAttribute("u")]
            public UserOccupationInfo UserOccupationInfo;
        }
    }
}
