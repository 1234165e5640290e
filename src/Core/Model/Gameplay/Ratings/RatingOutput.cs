/*
 * Shared reply of rating commands: tops keyed by rating type, plus user and alliance notes.
 * RatingManager.Update with a period and this type stores the tops and all four note lists, but
 * reads neither week time.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Ratings {
	public class RatingOutput
	{
	    [Json.JsonAttribute("c")] public DateTime? ThisWeekRatingTime;
        [Json.JsonAttribute("l")] public DateTime? LastWeekRatingTime;
        [Json.JsonAttribute("t")] public System.Collections.Generic.Dictionary<long, RatingTop> Tops;
        [Json.JsonAttribute("u")] public System.Collections.Generic.List<Assets.Core.Model.Gameplay.Users.Notes.UserNote> UserNotes;
        [Json.JsonAttribute("x")] public System.Collections.Generic.List<Assets.Core.Model.Gameplay.Alliances.Notes.AllianceNote> UserAlliances;
        [Json.JsonAttribute("a")] public System.Collections.Generic.List<Assets.Core.Model.Gameplay.Alliances.Notes.AllianceNote> AllianceNotes;
        [Json.JsonAttribute("o")] public System.Collections.Generic.List<Assets.Core.Model.Gameplay.Users.Notes.UserNote> AllianceOwners;
	}
}
