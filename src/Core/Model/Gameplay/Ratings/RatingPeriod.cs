/*
 * AllTime is 0, the default; ThisWeek is 1 and LastWeek is 2.
 */
namespace Assets.Core.Model.Gameplay.Ratings
{
    public enum RatingPeriod
    {
        AllTime=0,
        ThisWeek=1,
        LastWeek=2
    }
}
