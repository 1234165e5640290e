/*
 * Holds troop limits read from JSON. The alliance city limit is the last entry of the emitter
 * limits, or 0 when that array is null or empty.
 */
namespace Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info
{
    public class ArmySize
    {
        [Json.Json("s")] public int SingleLimit;
        [Json.Json("c")] public int CooperativeMineLimit;
        [Json.Json("e")] public int[] EmitterLimits;

        public int AllianceCityLimit
        {
            get
            {
                if (EmitterLimits == null || EmitterLimits.Length == 0)
                {
                    return 0;
                }

                return EmitterLimits[EmitterLimits.Length - 1];
            }
        }
    }
}
