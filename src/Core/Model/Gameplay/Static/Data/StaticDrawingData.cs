/*
 * Holds one JSON-loaded int array, the clicks for each drawing part.
 */
namespace Assets.Core.Model.Gameplay.Static.Data
{
    public class StaticDrawingData
    {
        [Json.Json("c")]
        public int[] ClicksPerDrawingPart;
    }
}
