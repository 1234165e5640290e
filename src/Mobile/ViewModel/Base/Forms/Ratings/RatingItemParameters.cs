/*
 * A data holder passed to rating row contexts. Top lists fill Item and Place, while own-rating
 * rows use Points, Place, RatingType and RatingName.
 */
using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Ratings;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class RatingItemParameters : IRatingItemParameter
	{
		public UserPrize QuestBonuses;
		public RatingItem Item;
		public long Points;
		public int Place;
		public int RatingType;
		public string RatingName;
		public long Territory;
		public RatingPeriod Period;
		public Action Callback;
	}
}
