using Json;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    /// <summary>
    /// Server command "Teleport": a random teleportation, or a directed one onto the free sector
    /// of an inactive user, named by that user's note.
    /// </summary>
    public class TeleportCmd : BaseTeleportCmd<TeleportCmd.Input>
    {
        private const string CmdName = "Teleport";

        /// <summary>
        /// A random teleportation when isRandom is true. False asks for a directed teleportation
        /// without a target, which Validate refuses.
        /// </summary>
        public TeleportCmd(bool isRandom)
            : base(isRandom, null)
        {
            Init(CmdName, new Input { IsRandom = isRandom });
        }

        /// <summary>
        /// A directed teleportation onto the sector of the user with the id targetUserId at pos.
        /// </summary>
        public TeleportCmd(long targetUserId, MapPos pos)
            : base(false, pos)
        {
            Init(CmdName, new Input { TargetUserId = targetUserId, Pos = pos });
        }

        protected override bool IsFeatureEnabled
        {
            get { return AppModel.Settings.Features.SectorTeleportation.Enabled; }
        }

        protected override void SetMoving(MapWrapper map)
        {
            map.StateId = MapStateId.ActiveMoving;
        }

        public class Input
        {
            [Json("r")]
            public bool IsRandom;

            /// <summary>
            /// Null for a random teleportation.
            /// </summary>
            [Json("u")]
            public long? TargetUserId;

            /// <summary>
            /// Null for a random teleportation.
            /// </summary>
            [Json("p")]
            public MapPos Pos;
        }
    }
}
