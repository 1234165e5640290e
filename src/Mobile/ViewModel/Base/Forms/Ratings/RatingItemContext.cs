/*
 * A row of a rating top list, filled from a RatingItem. It shows the user note, rounded points,
 * the prize for places in a period, and a capped place label. The two-argument Set also loads
 * effect info for the row's entity.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Static;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class RatingItemContext : RatingItemsBaseContext, ISettableContext<RatingItemParameters>, ISettableContext2<RatingItemParameters>
	{
		public readonly UserNoteContext UserNote = new UserNoteContext();
		public readonly Collection<TrophyItemRegularContext> GlobalMissionRatingRewardsList = new Collection<TrophyItemRegularContext>();
		
		public virtual void Set(RatingItemParameters value)
		{
			UserNote.Set(value.Item.EntityId);
			// Points are rounded to a whole number for the bonus display.
			Bonus.Set(Math.Round((double)value.Item.Points));
			AwardState.Set((int)ShowFlags.None);
			SetCorrectPointsValue(value.Item.Points);
			SetPlaceMode(value.Place);
			
			// No prize is shown for a period whose value is 0 or for rows without points.
			if ((int)value.Period != 0 && value.Item.Points > 0)
			{
				SetPrize(value.Place);
			}
		}
		
		public virtual void Set(UserReadGuard user, RatingItemParameters value)
		{
			Set(value);
			// Effects are loaded for the row's entity id after the plain fields are filled.
			SetEffectsInfo(user, value.Item.EntityId);
		}
		
		protected override void SetPlaceMode (int place)
		{
			base.SetPlaceMode(place);
			// The global limit is checked first. Places above it show as that limit plus "+",
			// places above the own limit show as that limit plus "+", and any other place shows as
			// its number.
			if (place > MaxGlboalRatingPlace)
			{
				PlaceNumber.Set(string.Format("{0}{1}", MaxGlboalRatingPlace, "+"));
			}
			else if (place > MaxOwnRatingPlace)
			{
				PlaceNumber.Set(string.Format("{0}{1}", MaxOwnRatingPlace, "+"));
			}
			else
			{
				PlaceNumber.Set(place);
			}
		}

		public void OnClick()
		{
			// Rows without a positive user id do not open the avatar.
			if (UserNote == null || UserNote.UserId <= 0)
			{
				return;
			}
			
			UserNote.OnAvatarClick();
		}
	}
}
