/*
 * A global rating top list with rating-type and period drop-downs, paged 50 items at a time.
 * Scroll changes call LoadRatings. The first request uses a zero id and step. Later requests pass
 * the last received entity id with a step of 1. Place numbers are counted on the client as rows
 * arrive. Switching type or period clears everything and starts again from the top.
 */
using System.Collections.Generic;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
	public class PersonalRatingContext : SimpleContext
	{
		public readonly DropDownContext RatingTypeDropDownItems = new DropDownContext();
		public readonly RatingsDropDownContext RatingPeriodDropDownItems = new RatingsDropDownContext();
		public readonly ContextList<RatingItemContext> RatingItems = new ContextList<RatingItemContext>();
		public readonly IntProperty LastScrollPosition = new IntProperty();
		public readonly IntProperty SelectedIndex = new IntProperty();
		public readonly BoolProperty NoRatingsMessage = new BoolProperty();
		public readonly BoolProperty ShowOverlay = new BoolProperty();
		public readonly BoolProperty ResetVloc = new BoolProperty();

		private const int RatingsCount = 50;
		private RatingPeriod _period = RatingPeriod.ThisWeek;
		private RatingType _ratingType = RatingType.UserAttacker;
		
		private int _indexRatingType;
		/// <summary>
		/// The next place number to assign. It starts at 1 and increases once per received row.
		/// </summary>
		private int _place = 1;
		/// <summary>
		/// 0 for the first request of a list and 1 for every following page.
		/// </summary>
		private int _moveStep;
		/// <summary>
		/// Entity id of the last row received, sent as the paging position of the next request.
		/// </summary>
		private long _lastIdValue;
		/// <summary>
		/// Row count after the previous page, used to move the selection after new rows arrive.
		/// </summary>
		private int _oldCollectionCount;

		/// <summary>
		/// Accumulates every page's rows. The whole set is passed to RatingItems after each
		/// response.
		/// </summary>
		private readonly HashSet<RatingItemParameters> _items = new HashSet<RatingItemParameters>();
		
		public PersonalRatingContext ()
		{
		}

		public void Set ()
		{
			var dropDownItems = new[]
			{
				"controls-ratings-attackRatingDropDownItem",
				"controls-ratings-defenseRatingDropDownItem",
				"controls-ratings-robberyRatingDropDownItem",
				"controls-ratings-raidsRatingDropDownItem"
			};

			RatingTypeDropDownItems.Set(dropDownItems, _indexRatingType, true, true);
			RatingPeriodDropDownItems.Set(_period, true);
		}

		protected override void OnEnabled ()
		{
			RatingTypeDropDownItems.OnItemSelected += OnRatingTypeClick;
			RatingPeriodDropDownItems.OnItemSelected += OnRatingPeriodClick;
			LastScrollPosition.OnChange += LoadRatings;
		}
		
		protected override void OnDisabled ()
		{
			RatingTypeDropDownItems.OnItemSelected -= OnRatingTypeClick;
			RatingPeriodDropDownItems.OnItemSelected -= OnRatingPeriodClick;
			LastScrollPosition.OnChange -= LoadRatings;

			LastScrollPosition.Set(0);
			ResetFlags();
			RatingItems.Clear();
			_items.Clear();
		}
		
		public void LoadRatings()
		{
			// Loading happens only at the top, position 0, or once the scroll position reaches one
			// page.
			if (LastScrollPosition.Value >= RatingsCount || LastScrollPosition.Value == 0)
			{		
				var getRatingCmd = new GetRatingTopCmd(_ratingType, _period, _lastIdValue, 0, _moveStep, RatingsCount);
				getRatingCmd
					.IfStarting(s => ShowOverlay.Set(true))
					.IfOk(cmd => {
						var response = (GetRatingTopCmd)cmd;
						var res = response.Response.Dto;
						if (res.TopItems != null)
						{
							var topItems = res.TopItems;
							for (int i = 0; i < topItems.Count; i++)
							{
								_lastIdValue = topItems[i].EntityId;
								var item = new RatingItemParameters { Item = topItems[i], Place = _place, Period = _period};
								_items.Add(item);
								
								_place++;
							}
						
							RatingItems.Set(_items);
						}
						
						// Every request after the first continues from _lastIdValue.
						_moveStep = 1;
						NoRatingsMessage.Set(RatingItems.Count == 0);
						// When a later page adds rows, the selection moves two rows before the
						// previous end. For example, going from 50 to 100 rows selects index 48.
						if (_oldCollectionCount != 0 && RatingItems.Count != _oldCollectionCount) 
						{
							SelectedIndex.Set(_oldCollectionCount - 2);
						}

						_oldCollectionCount = RatingItems.Count;
					
					})
					.IfFinished(e => ShowOverlay.Set(false))
					.Execute();
			}
		}
		
		public void OnRatingTypeClick ()
		{
			_indexRatingType = RatingTypeDropDownItems.Index;
			// Indices 0 to 3 follow the order of the drop-down labels. Any other index keeps the
			// previous type.
			switch (RatingTypeDropDownItems.Index)
			{
				case 0:
					_ratingType = RatingType.UserAttacker;
					break;
				case 1:
					_ratingType = RatingType.UserDefender;
					break;
				case 2:
					_ratingType = RatingType.UserRobber;
					break;
				case 3:
					_ratingType = RatingType.UserRaids;
					break;
			}

			RatingItems.Clear();
			_items.Clear();
			ResetFlags();
			// When the scroll position is non-zero, setting it to 0 triggers LoadRatings through
			// the subscribed OnChange handler. Otherwise the position would not change, so the
			// load is called directly.
			if (LastScrollPosition.Value != 0)
			{
				LastScrollPosition.Set(0);
			}
			else
			{
				LoadRatings();
			}
		}
		
		public void OnRatingPeriodClick()
		{
			_period = RatingPeriodDropDownItems.SelectedPeriod;

			RatingItems.Clear();
			_items.Clear();
			ResetFlags();
			if (LastScrollPosition.Value != 0)
			{
				LastScrollPosition.Set(0);
			}
			else
			{
				LoadRatings();
			}
		}
		
		public void ShowMyRating()
		{
			// Opens the own-rating form for the current user with the period selected here.
			AppViewModel.Forms.Open(FormType.OwnRatingForm, new OwnRatingContext.State{UserId = AppModel.UserId, Period = _period});
		}
		
		public void ShowTop()
		{
			ResetCameraPosition();
		}
		
		private void ResetFlags()
		{
			_oldCollectionCount = 0;
			SelectedIndex.Set(0);
			_place = 1;
			_lastIdValue = 0;
			_moveStep = 0;
		}
		
		public void ResetCameraPosition ()
		{
			ResetVloc.Set(!ResetVloc.Value);
		}
	}
}
