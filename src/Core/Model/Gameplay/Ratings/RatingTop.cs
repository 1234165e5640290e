/*
 * A slice of one rating. RatingManager merges Items by EntityId, while StartPosition and
 * ItemPositions stay as in the first stored top.
 */
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class RatingTop
    {
        [Json.JsonAttribute("t")] public List<RatingItem> Items;
        [Json.JsonAttribute("p")] public int StartPosition;
        [Json.JsonAttribute("i")] public List<int> ItemPositions;
    }
}
