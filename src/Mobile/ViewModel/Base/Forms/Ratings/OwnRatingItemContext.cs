/*
 * A row in the user's own rating list, filled from the top-level Points, Place and RatingType of
 * the parameters rather than from Item.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class OwnRatingItemContext : RatingItemContext
	{
		public readonly StringProperty RatingName = new StringProperty();

		public OwnRatingItemContext ()
		{
		}

		public override void Set(RatingItemParameters value)
		{
			AwardState.Set((int)ShowFlags.None);
			
			SetCorrectPointsValue(value.Points);
			SetPlaceMode(value.Place);
			SetRatingIcon(value.RatingType);

			// A prize shows only for a non-zero period with positive points.
			if ((int)value.Period != 0 && value.Points > 0)
			{
				SetPrize(value.Place);
			}
			RatingName.Set(value.RatingName);
		}
	}
}
