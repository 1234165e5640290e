/*
 * A data record for a favorite location entry, mapping id, type, comment and an optional add date
 * to single-letter JSON keys.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Misc
{
	public class FavoriteLocation
	{
		[JsonAttribute("u")]
		public long Id;
		
		[JsonAttribute("t")]
		public FavoriteUserTypeId TypeId;
		
		[JsonAttribute("c")]
		public string Comment;
		
		[JsonAttribute("d")]
		public DateTime? AddDate;
	}
}
