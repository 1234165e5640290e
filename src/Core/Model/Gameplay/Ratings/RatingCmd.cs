/*
 * Base for rating commands whose input is a period and a count. Subclasses call Init themselves,
 * and OnOk stores the reply's tops and notes under the period given at construction.
 */
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public abstract class RatingCmd : GameCmd
        <RatingCmd.Input, RatingOutput>
    {
        protected readonly RatingPeriod Period;

        protected RatingCmd(RatingPeriod period)
        {
            Period = period;
        }

        protected override void OnOk(RatingOutput result)
        {
            AppModel.Ratings.Update(Period, result);
        }

        public class Input
        {
            [Json.JsonAttribute("p")] public RatingPeriod RatingPeriod;
            [Json.JsonAttribute("c")] public int Count;
        }
    }
}
