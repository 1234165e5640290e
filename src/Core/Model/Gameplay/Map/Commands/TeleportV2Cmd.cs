using Json;

namespace Assets.Core.Model.Gameplay.Map.Commands
{
    /// <summary>
    /// Server command "TeleportV2" of the second sector teleportation: directed to any free
    /// position, or random when isRandom is true (the position is then ignored).
    /// </summary>
    public class TeleportV2Cmd : BaseTeleportCmd<TeleportV2Cmd.Input>
    {
        public TeleportV2Cmd(MapPos pos, bool isRandom)
            : base(isRandom, pos)
        {
            Init("TeleportV2", new Input { Pos = isRandom ? null : pos, IsRandom = isRandom });
        }

        protected override bool IsFeatureEnabled
        {
            get { return AppModel.Settings.Features.SectorTeleportationV2.Enabled; }
        }

        protected override void SetMoving(MapWrapper map)
        {
            map.StateId = MapStateId.ActiveMoving;
            map.V2State = MapV2StateId.ActiveMoving;
        }

        public class Input
        {
            /// <summary>
            /// Null for a random teleportation.
            /// </summary>
            [Json("p")]
            public MapPos Pos;

            [Json("r")]
            public bool IsRandom;
        }
    }
}
