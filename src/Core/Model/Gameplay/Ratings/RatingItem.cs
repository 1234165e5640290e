/*
 * One entry of a rating top; RatingManager matches entries by EntityId when merging and overwrites
 * ObjId and Points.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class RatingItem
    {
        [Json.JsonAttribute("u")] public long EntityId;
        [Json.JsonAttribute("o")] public long? ObjId;
        [Json.JsonAttribute("p")] public long Points;
        [Json.JsonAttribute("t")] public DateTime? Time;
    }
}
