/*
 * Collects the resources gathered from one occupied user, applying the result locally before the
 * server answers and reconciling it afterwards. Validate checks that the user is occupied, in the
 * Collecting state, and that enough hours have passed. It also precomputes the amount and saves
 * the previous collection time and coefficient. PreEdit adds that amount and stamps a new time and
 * coefficient. Edit swaps in the server's values when they differ, and Undo subtracts the amount
 * and restores the saved fields. PreEdit, Edit and Undo all read the fields Validate fills.
 */
using System;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Occupation.Commands
{
    public class OccupationCollectResourcesCmd : UserEditCmd<OccupationCollectResourcesCmd.Input, OccupationCollectResourcesCmd.Output>
    {
        /// <summary>
        /// Snapshot taken in Validate and reused by the later steps, so the amount added and the
        /// amount removed on Undo are identical.
        /// </summary>
        private Resources _collectedResources;
        private DateTime? _prevLastCollectionTime;
        private double _prevCollectionCoeff;

        public OccupationCollectResourcesCmd(long userId)
        {
            var input = new Input { UserId = userId };
            Init(@"Occupation.CollectResources", input);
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
            
            if (occupationInfo.State != OccupationState.Collecting)
            {
                throw new ClientLogicException(ErrorCode.Occupation_TooEarlyToCollectResources, "Too early to collect resources");
            }

            var time = AppModel.ServerTime.UtcNow;
            // The period starts at the last collection or, before the first one, at occupation
            // start plus the start delay. Example: start 10:00, 2 h delay, no collection yet: the
            // period starts at 12:00. At 15:30 that is 3.5 h, which must be at least
            // MinimumCollectionPeriod.
            var startTime = occupationInfo.LastCollectionTime ?? occupationInfo.OccupationStartTime.AddHours(AppModel.Settings.Features.Occupation.CollectionStartDelayHours);
            var timeSpan = time - startTime;
            if (timeSpan.TotalHours < AppModel.Settings.Features.Occupation.MinimumCollectionPeriod)
            {
                throw new ClientLogicException(ErrorCode.Occupation_TooEarlyToCollectResources, "Too early to collect resources");
            }

            var note = AppModel.OccupiedUserNotes[input.UserId];
            // The hourly rate depends on the occupied user's level from their note and on the
            // record's current coefficient.
            var perHour = AppModel.OccupiedUserNotes.GetCollectingResourcesPerHour(note.Level, occupationInfo.CollectionCoeff);
            // Hours are capped at MaximumCollectionPeriod. Example: 100 per hour, 3.5 h, cap 24
            // gives 350 of the record's resource type.
            _collectedResources = Resources.FromType(occupationInfo.ResourceTypeId, perHour * Math.Min(AppModel.Settings.Features.Occupation.MaximumCollectionPeriod, (AppModel.ServerTime.UtcNow - startTime).TotalHours));
            
            _prevLastCollectionTime = occupationInfo.LastCollectionTime;
            _prevCollectionCoeff = occupationInfo.CollectionCoeff;
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            user.Resources.Add(_collectedResources);
            var occupationInfo = user.Occupation.GetUserOccupationInfoById(input.UserId);
            occupationInfo.LastCollectionTime = AppModel.ServerTime.UtcNow;
            // The new coefficient is derived from the new collection time, so both must be updated
            // together.
            occupationInfo.CollectionCoeff = AppModel.OccupiedUserNotes.GetCollectingFactor(occupationInfo.LastCollectionTime.Value);
            user.Occupation.OnUserOccupationStateChanged.Enqueue(occupationInfo);
            user.Occupation.OnChanged.Enqueue();
        }

        protected override void Edit(UserEditGuard user, Input input, Output output)
        {
            // The local resources are corrected only when the server's amount differs: the
            // optimistic amount is removed and the server's amount is added.
            if (_collectedResources.NotEquals(output.Resources))
            {
                user.Resources.Substract(_collectedResources);
                user.Resources.Add(output.Resources);
            }

            var occupationInfo = user.Occupation.GetUserOccupationInfoById(input.UserId);
            // The server's time and coefficient replace the locally stamped ones unconditionally.
            occupationInfo.LastCollectionTime = output.LastCollectionTime;
            occupationInfo.CollectionCoeff = output.CollectionCoeff;
            user.Occupation.OnChanged.Enqueue();
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Resources.Substract(_collectedResources);
            var occupationInfo = user.Occupation.GetUserOccupationInfoById(input.UserId);
            // Restores the values saved in Validate, including a null LastCollectionTime if there
            // had been no collection before.
            occupationInfo.LastCollectionTime = _prevLastCollectionTime;
            occupationInfo.CollectionCoeff = _prevCollectionCoeff;
            user.Occupation.OnChanged.Enqueue();
            return false;
        }
        
        
        public class Input
        {
            [JsonAttribute("u")]
            public long UserId;
        }

        public class Output
        {
            [JsonAttribute("d")]
            public DateTime LastCollectionTime;
            
            [JsonAttribute("f")]
            public double CollectionCoeff;

            [JsonAttribute("r")]
            public Resources Resources;
        }
    }
}
