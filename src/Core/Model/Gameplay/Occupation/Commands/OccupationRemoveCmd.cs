/*
 * Removes one occupied user from the player's occupation data, applying the removal locally before
 * the server answers. Validate rejects the request when there is no occupation data or no record
 * for the id, and keeps the found record. PreEdit removes the record by id, and Undo adds that
 * same saved record back.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation.Commands
{
    public class OccupationRemoveCmd : UserEditCmd<OccupationRemoveCmd.Input, Void>
    {
        /// <summary>
        /// Holds the very object found in Validate, so Undo reinserts the original record with all
        /// its collected state rather than a copy.
        /// </summary>
        private UserOccupationInfo _removedUser;

        public OccupationRemoveCmd(long userId)
        {
            var input = new Input {UserId = userId};
            Init(@"Occupation.Remove", input);
        }
        
        protected override void Validate(UserReadGuard user, Input input)
        {
            if (!user.Occupation.HasData)
            {
                throw new ClientLogicException(ErrorCode.Occupation_UserIsAlreadyOccupied, "User is not occupied.");
            }

            var occupationInfo = user.Occupation.GetUserOccupationInfoById(input.UserId);
            if (occupationInfo == null)
            {
                throw new ClientLogicException(ErrorCode.Occupation_UserIsNotOccupied, "User is not occupied");
            }

            _removedUser = occupationInfo;
        }
        
        /// <summary>
        /// The command's output type is Void, so the local removal in this step is the whole
        /// visible change.
        /// </summary>
        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Occupation.RemoveOccupiedUserById(input.UserId);
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Occupation.AddOccupiedUser(user, _removedUser);
            return false;
        }
        
        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;
        }
    }
}
