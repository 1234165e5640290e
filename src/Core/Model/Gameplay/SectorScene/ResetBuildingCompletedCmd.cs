/*
 * A user edit command that clears a building's ShowCompleted graphics flag, sent under the type
 * name set in the constructor with the building id as its only input. Validate looks up the
 * building and caches it, PreEdit saves the old flag value and clears it, and Undo writes that
 * value back. Validate must run before either of the other two.
 */
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.SectorScene
{
    public class ResetBuildingCompletedCmd : UserEditCmd<ResetBuildingCompletedCmd.Input, Void>
    {
        public class Input
        {
            [Json ("i")]
            public long BuildingId;
        }

        /// <summary>
        /// Set by Validate and read by PreEdit and Undo; null until Validate has run.
        /// </summary>
        private SceneObject _building;
        /// <summary>
        /// The flag value seen by PreEdit, which Undo restores.
        /// </summary>
        private bool _prevShowCompleted;

        public ResetBuildingCompletedCmd(UserRef<SceneObject> buildingRef)
            : this(GetBuildingId(buildingRef))
        {}

        private static long GetBuildingId(UserRef<SceneObject> buildingRef)
        {
            long buildingId;
            // The guard is disposed as soon as the id is read, so only the long id outlives the
            // read, not the SceneObject.
            using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
            {
                buildingId = buildingRef.Get(user).Id;
            }

            return buildingId;
        }

        public ResetBuildingCompletedCmd(long buildingId)
        {
            string type = "SceneManager.ResetBuildingCompleted";
            var input = new Input();
            input.BuildingId = buildingId;

            Init(type, input);
        }

        override protected void Validate(UserReadGuard user, Assets.Core.Model.Gameplay.SectorScene.ResetBuildingCompletedCmd.Input input)
        {
            _building = user.Sector.GetBuilding(input.BuildingId);
            // An unknown id stops the command here, before PreEdit changes anything.
            if (_building == null) {
                throw new Assets.Core.Model.Common.Errors.ClientLogicException("Building with such id not found.");
            }
        }

        override protected void PreEdit(UserEditGuard user, Assets.Core.Model.Gameplay.SectorScene.ResetBuildingCompletedCmd.Input input)
        {
            _prevShowCompleted = _building.GraphicsInfo.ShowCompleted;
            _building.GraphicsInfo.ShowCompleted = false;
        }

        override protected bool Undo(UserEditGuard user, Assets.Core.Model.Gameplay.SectorScene.ResetBuildingCompletedCmd.Input input)
        {
            _building.GraphicsInfo.ShowCompleted = _prevShowCompleted;
            return false;
        }
    }
}
