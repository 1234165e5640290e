/*
 * Rating winners for one date, with item lists keyed by an int.
 */
using System;
using System.Collections.Generic;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings
{
    public class RatingWinners
    {
        [Json.JsonAttribute("d")] public DateTime? RatingDate;
        [Json.JsonAttribute("t")] public Dictionary<int, List<RatingItem>> Tops;
    }
}
