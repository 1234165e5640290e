/*
 * Backs an alliance ratings list: it pages the all-time alliance influence top in chunks of
 * RatingsCount as the user scrolls, can put the user's pending alliance invitations in front of
 * it, and can switch to a name search or to a view of the user's own alliance. Every load path
 * adds parameter objects to the shared _items set and then passes the whole set to
 * RatingItems.Set, so _items is cleared together with RatingItems whenever the view changes. While
 * the context is enabled, each LastScrollPosition change calls LoadRatingsImpl, which either
 * continues an active search or requests the next top page. Paging state (_receivedCount, _place,
 * _moveStep, _moveFrom) persists between requests and is zeroed by the reset helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class AlliancesDataContext : SimpleContext
    {
        /// <summary>
        /// Stored as an int in ButtonClansType; ShowMyAllianceRating sets AllClans after showing
        /// the own alliance and MyClan after returning to the full top, and a press while AllClans
        /// is set goes back to the top.
        /// </summary>
        public enum ButtonClansTypes
        {
            MyClan,
            AllClans
        }

        /// <summary>
        /// Page size for both top and search requests; a received total that is not a multiple of
        /// it means the last page was short and paging stops.
        /// </summary>
        const int RatingsCount = 50;
        
        public readonly ContextList<AllianceRatingItemContext> RatingItems = new ContextList<AllianceRatingItemContext>();
        public readonly BoolProperty NoRatingsMessage = new BoolProperty();
        public readonly BoolProperty ShowOverlay = new BoolProperty();
        public readonly BoolProperty ButtonClansShow = new BoolProperty();
        public readonly BoolProperty ResetVloc = new BoolProperty();
        public readonly IntProperty LastScrollPosition = new IntProperty();
        public readonly IntProperty SelectedIndex = new IntProperty();
        public readonly IntProperty ButtonClansType = new IntProperty();
        public readonly StringProperty SearchText = new StringProperty();

        /// <summary>
        /// Accumulates row parameters across pages, and the whole set is passed to RatingItems.Set
        /// on every load, not just the new page.
        /// </summary>
        private readonly HashSet<IRatingItemParameter> _items = new HashSet<IRatingItemParameter>();

        private bool _showItemsHeader;
        private bool _isFirstSearch = true;
        private bool _searchInProgress;
        private bool _ownAllianceShown;

        private int _moveFrom;
        /// <summary>
        /// Rank given to the next top row; recomputed after each page as the number of
        /// non-invitation rows plus one.
        /// </summary>
        private int _place = 1;
        /// <summary>
        /// Passed to GetRatingTopCmd; it is 0 until the first top response arrives and 1
        /// afterwards, and ResetCommonFlags sets it back to 0.
        /// </summary>
        private int _moveStep;
        /// <summary>
        /// Raw count of rows received from the server, before filtering, used by the end-of-paging
        /// check in LoadRatingsImpl.
        /// </summary>
        private int _receivedCount;

        private string _searchString = string.Empty;
        private bool _userHasAlliance;

        public event Action OnJoinInited;

        protected override void OnEnabled()
        {
            // Scrolling the list is what triggers loading further pages.
            LastScrollPosition.OnChange += LoadRatingsImpl;
        }

        protected override void OnDisabled()
        {
            LastScrollPosition.OnChange -= LoadRatingsImpl;
            // Reset after unsubscribing, so this does not start a load.
            LastScrollPosition.Set(0);
        }

        /// <summary>
        /// allianceFlag controls whether the own-alliance button is shown; reset clears the search,
        /// counters and rows before loading, so with reset the search check below never blocks.
        /// </summary>
        public void LoadRatings(bool withInvites = false, bool allianceFlag = false, bool reset = false)
        {
            _userHasAlliance = allianceFlag;
            ButtonClansShow.Set(_userHasAlliance);
            if (reset)
            {
                _searchString = string.Empty;
                SearchText.Set(_searchString);
                ResetCommonFlags();
                RatingItems.Clear();
                _items.Clear();
            }

            // While a search text is present the search results are kept and the top is not
            // loaded.
            if (!string.IsNullOrEmpty(SearchText.Value))
            {
                return;
            }

            if (withInvites)
            {
                LoadInvites();
            }

            LoadRatingsImpl();
        }

        void LoadRatingsImpl()
        {
            // Example: after 50 and 100 rows the next page is requested; after 120 rows 120 % 50 =
            // 20, so no more pages are requested. At scroll position 0, or before any rows arrive,
            // the load always proceeds.
            if (LastScrollPosition.Value > 0 && _receivedCount > 0 && _receivedCount % RatingsCount != 0)
            {
                return;
            }

            if (!string.IsNullOrEmpty(SearchText.Value) && _searchInProgress)
            {
                ContinueSearchingAlliances();
                return;
            }

            // Requests continue after the last shown row's alliance id, or from 0 when the list is
            // empty.
            var from = RatingItems.Count > 0 ? RatingItems.List[RatingItems.Count - 1].AllianceId : 0;
            var command = new GetRatingTopCmd(RatingType.AllianceInfluence, RatingPeriod.AllTime, from, 0, _moveStep, RatingsCount);

            command.IfOk(delegate(IGameCmd cmd)
            {
                var dto = ((GetRatingTopCmd)cmd).Response.Dto;
                List<RatingItem> items = dto.TopItems;

                if (items != null)
                {
                    List<RatingItem> additional = dto.AdditionalItems;
                    _receivedCount += items.Count;

                    // A top page replaces the own-alliance view instead of being appended to it.
                    if (_ownAllianceShown)
                    {
                        RatingItems.Clear();
                        _items.Clear();
                        _ownAllianceShown = false;
                        ButtonClansType.Set((int)ButtonClansTypes.MyClan);
                    }

                    // Only rows with non-negative points whose id is in AppModel.AllianceNotes
                    // become list rows; _receivedCount above still counts all of them.
                    List<RatingItem> allianceNotes = items
                        .Where(x=>x.Points >= 0 && AppModel.AllianceNotes.Contains(x.EntityId))
                        .ToList();

                    // Places continue from _place over the filtered rows, e.g. with _place 51 the
                    // rows get 51, 52 and so on.
                    for (int i = 0; i < allianceNotes.Count; i++)
                    {
                        var mark = 0L;
                        // Territory is the matching additional item's Points, or 0 when it has
                        // none.
                        if (additional != null)
                        {
                            var r = additional.FirstOrDefault(x => x.EntityId == allianceNotes[i].EntityId);
                            mark = r != null ? r.Points : 0;
                        }
                        RatingItemParameters parameters = new RatingItemParameters
                        {
                            Territory = mark,
                            Item = allianceNotes[i],
                            Place = _place + i,
                            Callback = delegate
                            {
                                if (OnJoinInited != null)
                                {
                                    OnJoinInited();
                                }
                                DisableListItemButtons();
                            }
                        };
                        _items.Add(parameters);
                    }

	                using(var user = AppModel.ReadUser())
	                {
						RatingItems.Set(user, _items);
	                }

	                // Invitation rows are not ranked; e.g. 3 invitations plus 50 alliances gives
	                // _place 51.
	                _place = RatingItems.List.Count(a => !a.Alliance.IsInvitation) + 1;
			        // The list-tab header goes on the first alliance row only when invitations
			        // were shown above it.
			        if (_showItemsHeader && RatingItems.List.Count(a => !a.Alliance.IsInvitation) > 0)
			        {
			            RatingItems.List.First(a => !a.Alliance.IsInvitation).Alliance.SetHeader(Localizer.Instance.Localize("controls-embassy-alliancesListTab"));
			        }

					// Rows added while a join is in progress get their join buttons locked too.
					if (AlliancesTabContext.JoinAllianceInProgress)
					{
						DisableListItemButtons();
					}
                }

                // Set even when TopItems was null, so later requests use step 1.
                _moveStep = 1;
                // The empty message depends on all rows, invitations included.
                NoRatingsMessage.Set(RatingItems.Count == 0);
            })
            .IfStarting(cmd => ShowOverlay.Set(true))
            .IfFinished(cmd => ShowOverlay.Set(false))
            .IfError(cmd =>
            {
                ShowOverlay.Set(false);
            })
            .Execute();
        }

        /// <summary>
        /// Toggles between the full top and the user's own alliance row.
        /// </summary>
        public void ShowMyAllianceRating()
        {
            SearchText.Set(string.Empty);

            if ((ButtonClansTypes)ButtonClansType.Value == ButtonClansTypes.AllClans)
            {
                ResetFlags();
                RatingItems.Clear();
                _items.Clear();
                LoadRatings(false,_userHasAlliance);
                ButtonClansType.Set((int)ButtonClansTypes.MyClan);
                return;
            }

            // Nothing happens when the user has no alliance or its row is already shown.
            long? id;
            using (var user = AppModel.ReadUser())
            {
                id = user.Alliance.UserAllianceId;
            }

            if(id == null || _ownAllianceShown)
            {
                return;
            }
            
            RatingItems.Clear();
            _items.Clear();
            ResetFlags();
            _ownAllianceShown = true;

            var command = new FindAllianceRatingCmd(id.Value,1);

            command.IfOk(delegate(IGameCmd cmd)
            {
                FindAllianceRatingCmd findAllianceCmd = (FindAllianceRatingCmd)cmd;
                // The influence top supplies Territory marks while the level top supplies the
                // rows, matched by EntityId; each row's place is the level top's StartPosition
                // plus one.
                findAllianceCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AllianceInfluence, out RatingTop prevRating);
                findAllianceCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AllianceLevel, out RatingTop rating);

                if (rating != null)
                {
                    for (int i = 0; i < rating.Items.Count; i++)
                    {
                        var mark = 0L;
                        if (prevRating != null)
                        {
                            var r = prevRating.Items.FirstOrDefault(x => x.EntityId == rating.Items[i].EntityId);
                            mark = r != null ? r.Points : 0;
                        }
                        RatingItemParameters parameters = new RatingItemParameters
                        {
                            Territory = mark,
                            Item = rating.Items[i],
                            Place = rating.StartPosition + 1,
                            Callback = delegate
                            {
                                if (OnJoinInited != null)
                                {
                                    OnJoinInited();
                                }
                                DisableListItemButtons();
                            }
                        };

                        _items.Add(parameters);
                    }
                }

                // Flips the button so the next press returns to the full top.
                ButtonClansType.Set((int)ButtonClansTypes.AllClans);

	            using(var user = AppModel.ReadUser())
	            {
					RatingItems.Set(user, _items);
	            }

            })
            .IfStarting(cmd => ShowOverlay.Set(true))
            .IfFinished(cmd => ShowOverlay.Set(false))
            .Execute();
        }

        void ContinueSearchingAlliances()
        {
            ExecuteSearchForAlliances();
        }

        /// <summary>
        /// Reads the current user's invitations and adds one row each, with Index set to its
        /// position, before any rating rows load.
        /// </summary>
        void LoadInvites()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var invitations = user.Alliance.UserAllianceInvitations;

                for (int i = 0; i < invitations.Count; i++)
                {
                    AllianceRatingItemContext.AllianceItemParams parameters = new AllianceRatingItemContext.AllianceItemParams
                    {
                        Index = i,
                        Invitation = invitations[i],
                        InvitationRemoveCallback = RemoveInvitation
                    };
                    _items.Add(parameters);
                }

                RatingItems.Set(user, _items);
            }

            // Remembered so LoadRatingsImpl adds the alliance-list header once rating rows follow
            // the invitations.
            _showItemsHeader = RatingItems.Count > 0;

            if (_showItemsHeader)
            {
                // Only the first invitation row carries the invitations header.
                RatingItems.List.First().Alliance.SetHeader(Localizer.Instance.Localize("forms-embassyForm-invitationsGroupHeader"));
            }
        }

        void RemoveInvitation(int id, UserAllianceInvitation invitation)
        {
            var cmd = new DeclineAllianceInvitationCmd(invitation);

            // After a decline succeeds, everything is reset and reloaded with invitations, so the
            // declined one disappears.
            cmd.IfOk(delegate()
            {
                LoadRatings(true, _userHasAlliance, true);
            })
            .Execute();
        }

        /// <summary>
        /// Fetches one search page of RatingsCount rows starting at _moveFrom for the lowercased
        /// _searchString.
        /// </summary>
        void ExecuteSearchForAlliances()
        {
            var command = new FindAlliancesRatingCmd(_searchString,_moveFrom,RatingsCount);

            command.IfOk(delegate(IGameCmd cmd)
          {
              FindAlliancesRatingCmd findAlliancesCmd = (FindAlliancesRatingCmd)cmd;
              findAlliancesCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AllianceInfluence, out RatingTop prevRating);
              findAlliancesCmd.Response.Dto.Tops.TryGetValue((long)RatingType.AllianceLevel, out RatingTop rating);

              // An empty first page shows a message and clears the list; an empty later page
              // leaves the list unchanged.
              if (rating == null || rating.Items.Count == 0)
              {
                  if (_isFirstSearch)
                  {
                      AppViewModel.Dialogs.OpenMessageBox(Localizer.SafeLocalize("popups-requestReturnNothingPopup-requestIsEmpty"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
                      RatingItems.Clear();
                  }

                  return;
              }

              // The first non-empty result replaces the top list and resets the top paging
              // counters.
              if(_isFirstSearch)
              { 
                  ResetCommonFlags();
                  RatingItems.Clear();
                  _items.Clear();
              }

              var items =  rating.Items;
              
              _isFirstSearch = false;
              // Search shares _receivedCount with the top paging check, so a short search page
              // also stops scroll loading.
              _receivedCount += items.Count;
              _searchInProgress = true;

              for (int i = 0; i < items.Count; i++)
              {
                  var mark = 0L;
                  if (prevRating != null)
                  {
                        // Marks come from the influence top; Place uses this row's own entry in
                        // ItemPositions plus one.
                        var r = prevRating.Items.Find(x => x.EntityId == items[i].EntityId);
                        mark = r != null ? r.Points : 0;
                  }
                  RatingItemParameters parameters = new RatingItemParameters
                  {
                      Territory = mark,
                      Item = items[i],
                      Place = rating.ItemPositions[i] + 1,
                      Callback = delegate
                      {
                          if (OnJoinInited != null)
                          {
                              OnJoinInited();
                          }
                          DisableListItemButtons();
                      }
                  };
                  _items.Add(parameters);
              }

	          using(var user = AppModel.ReadUser())
	          {
					RatingItems.Set(user, _items);
	          }

              // Advances the search offset, e.g. 0, 50, 100 across successive pages.
              _moveFrom += RatingsCount;

          })
            .IfStarting(cmd => ShowOverlay.Set(true))
            .IfFinished(cmd => ShowOverlay.Set(false))
            .Execute();
        }

        /// <summary>
        /// Runs when the user submits the search field; the text is trimmed before use.
        /// </summary>
        void FindAlliance()
        {
            SearchText.Set(SearchText.Value.Trim());

            // Clearing the text ends an active search and returns to the top; with no active
            // search it does nothing.
            if (string.IsNullOrEmpty(SearchText.Value))
            {
                if (!_searchInProgress)
                {
                    return;
                }

                RatingItems.Clear();
                _items.Clear();
               
                ResetFlags();
                
                // A nonzero scroll set back to 0 raises the change handler, which loads the top;
                // at 0 the load is called directly.
                if(LastScrollPosition.Value != 0)
                {
                    LastScrollPosition.Set(0);
                }
                else
                {
                    LoadRatingsImpl();
                }

                return;
            }

            // Comparison is case-insensitive; resubmitting the same query does nothing.
            var str = SearchText.Value.ToLower();
            if (str == _searchString)
            {
                return;
            }

            // A new query starts from offset 0 and counts as a first search, so its first result
            // replaces the list.
            ResetSearchFlags();
            ResetVloc.Set(!ResetVloc.Value);

            _searchString = str;

            _searchInProgress = true;

            ExecuteSearchForAlliances();
        }

        public void OnAllianceSearch()
        {
            FindAlliance();
        }


        /// <summary>
        /// Locks the JoinAcademy action on every row currently in the list.
        /// </summary>
        void DisableListItemButtons()
        {
            foreach (var item in RatingItems)
            {
                item.Alliance.LockActionButton(AllianceNoteContext.ButtonType.JoinAcademy);
            }
        }

        void ResetFlags()
        {
            ResetCommonFlags();
            ResetSearchFlags();
        }

        /// <summary>
        /// Clears top paging and own-alliance state and sets the button back to MyClan.
        /// </summary>
        void ResetCommonFlags()
        {
            _ownAllianceShown = false;
            _receivedCount = 0;
            SelectedIndex.Set(0);
            _place = 1;
            _moveStep = 0;
            ResetVloc.Set(!ResetVloc.Value);
            ButtonClansType.Set((int) ButtonClansTypes.MyClan);
        }

        /// <summary>
        /// Clears search paging state so the next query starts fresh.
        /// </summary>
        void ResetSearchFlags()
        {
            _searchInProgress = false;
            _isFirstSearch = true;
            _searchString = string.Empty;
            _moveFrom = 0;
        }

    }
}
