/*
 * Shows one global news message in a form and manages its optional "goto" button. Refresh copies
 * the message held in State into bindable properties, decides whether the next and discuss buttons
 * appear, and queues marking the message as read. SetGotoButtonData and OnGoto both switch on the
 * message's ActionOnRead type: the first sets the button's visibility, label and color, and the
 * second navigates when the button is pressed. The fields _allianceId and _tournamentRef are
 * filled during Refresh and read by OnGoto, so a refresh has to run before the button is pressed
 * for those two action types. OnNext reopens the same form on the following message.
 */
using System;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Forms.News
{
    /// <summary>
    /// Properties are bound by the view. The State type parameter carries the message being shown
    /// and its position in the user's global message list.
    /// </summary>
    public class NewsContext : FormContext<NewsContext.State>
    {
        public readonly StringProperty Text = new StringProperty();

        public readonly StringProperty ImageUrl = new StringProperty();

        /// <summary>
        /// Set by Refresh to whether another message follows the current one in the list.
        /// </summary>
        public readonly BoolProperty ShowNext = new BoolProperty();
        public readonly BoolProperty ShowDiscuss = new BoolProperty();

        public readonly BoolProperty ShowGoto = new BoolProperty();

        public readonly StringProperty ButtonText = new StringProperty();

        public readonly StringProperty Date = new StringProperty();

        public readonly StringProperty NewsTitle = new StringProperty();

        /// <summary>
        /// Holds a ButtonGotoColors value as an int. This class sets only Green (bank, black
        /// market, my items) and Purple (map towers) after the initial Blue.
        /// </summary>
        public readonly IntProperty ButtonGotoColor = new IntProperty((int) ButtonGotoColors.Blue);
        /// <summary>
        /// Filled by SetGotoButtonData_OpenTournament with the user's first tournament. OnGoto
        /// passes it on when there is at most one tournament.
        /// </summary>
        private UserRef<QuestState> _tournamentRef;
        /// <summary>
        /// Set from the user's alliance during refresh. OnGoto opens the embassy only when it is
        /// above zero.
        /// </summary>
        private long _allianceId;

        /// <summary>
        /// Message may be null, in which case Refresh leaves every property as it was. Index is the
        /// message's position in user.Messages.GlobalMessages and is used by ShowNext and OnNext.
        /// </summary>
        public class State
        {
            public GlobalMessage Message;
            public int Index;
        }

        /// <summary>
        /// Numeric values are stored in ButtonGotoColor as ints, so the view reads them by number.
        /// </summary>
        public enum ButtonGotoColors
        {
            Red = 0,
            Green = 1,
            Blue = 2,
            Purple = 3
        }


        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        protected override void Initialize(UserReadGuard user)
        {
            // The form title is set once from a localization key and does not depend on the
            // message.
            TitleText.SetLocalizedValue("forms-settings-newsTabName");
        }

        protected override void Refresh(UserReadGuard user)
        {
            // A null message leaves every property untouched and marks nothing as read.
            if (CurrentState.Message == null)
                return;
            // Null header or text become empty strings, so the view never receives null for these
            // two properties.
            NewsTitle.Set(CurrentState.Message.Header ?? string.Empty);
            Text.Set(CurrentState.Message.Text ?? string.Empty);
            var path = CurrentState.Message.PathToImage;
            // An empty image path is only logged. It is still assigned, so the view gets the empty
            // value.
            if (string.IsNullOrEmpty(path))
                Log.Warn("NEWS IMAGE NAME IS EMPTY !");
            ImageUrl.Set(path);
            SetGotoButtonData();
            // With 3 messages, Index 1 gives 3 > 2, so the button is shown. Index 2 gives 3 > 3,
            // so it is hidden.
            ShowNext.Set(user.Messages.GlobalMessages.Count > CurrentState.Index + 1);
            var discussion = CurrentState.Message.Discussion;
            // Discussion is offered when it exists, is enabled and the user's level is at least
            // MinUserLevel. With MinUserLevel 10, level 9 hides it and level 10 shows it.
            ShowDiscuss.Set(discussion != null && discussion.Enabled && !(user.Experience.Level < discussion.MinUserLevel));
            // Marking as read is deferred to the next frame inside its own edit session. The
            // lambda reads CurrentState when it runs, not when it is queued.
            AppViewModel.CallOnNextFrame(() => { using (var editUser = AppModel.EditUser()) editUser.Messages.MarkGlobalMessageAsRead(CurrentState.Message.Id); });
        }

        private void SetGotoButtonData()
        {
            // No action means no goto button. Label and color are left as they are.
            var action = CurrentState.Message.ActionOnRead;
            if (action == null)
            {
                ShowGoto.Set(false);
                return;
            }
            // OnGoto handles the same set of action types. Any other type throws
            // ArgumentOutOfRangeException, so a new type has to be added to both switches.
            switch (action.Type)
            {
                case ClientActionType.MobileOpenBuilding:
                case ClientActionType.OpenBuilding:
                    SetGotoButtonData_OpenBuilding(action);
                    break;
            
                case ClientActionType.MobileOpenQuest:
                case ClientActionType.OpenQuest:
                    SetGotoButtonData_OpenQuest(action);
                    break;
            
                case ClientActionType.OpenUrl:
                    // The URL button appears only when there is a non-empty address to open.
                    ShowGoto.Set(!string.IsNullOrEmpty(action.ArgStr));
                    ButtonText.SetLocalizedValue("forms-news-gotoUrl");
                    break;
            
                case ClientActionType.MobileOpenBank:
                case ClientActionType.OpenBank:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoBank");
                    ButtonGotoColor.Set((int) ButtonGotoColors.Green);
                    break;
            
                case ClientActionType.OpenGift:
                    // Gifts get no button here, although OnGoto has a branch that opens the
                    // treasure box for them.
                    ShowGoto.Set(false);
                    break;

                case ClientActionType.OpenUnitShop:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoUnitShop");
                    break;

                case ClientActionType.OpenBuildingShop:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoBuildingShop");
                    break;
                                    
                case ClientActionType.MobileOpenBlackMarket:
                    // ArgInt is the category tab to open. When it is missing, the method returns
                    // without touching ShowGoto, which keeps its previous value.
                    if ( action.ArgInt == null)
                    {
                        Log.Error("NO TAB INDEX TO OPEN !");
                        return;
                    }
                    ShowGoto.Set(true);
                    ButtonGotoColor.Set((int) ButtonGotoColors.Green);
                    ButtonText.SetLocalizedValue("forms-news-gotoBlackMarket");
                    break;
                                    
                case ClientActionType.MobileOpenMyItems:
                                      
                    if (action.ArgInt == null)
                    {
                        Log.Error("NO TAB INDEX TO OPEN !");
                        return;
                    }
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        // The button is offered only when the user owns at least one black market
                        // item and fluent quest 103 is in CompletedFluentQuests. Otherwise it
                        // returns without changing ShowGoto.
                        if (user.BlackMarket.GetAllItemsCount() <= 0 ||
                            !user.Quests.CompletedFluentQuests.Contains(103))
                        {
                            Log.Warn("YOU CAN'T OPEN 'MY ITEMS' FROM THIS NEWS. YOU HAVE NO BOUGHT ITEMS!");
                            return;
                        }
                    }
                    ShowGoto.Set(true);
                    ButtonGotoColor.Set((int) ButtonGotoColors.Green);
                    ButtonText.SetLocalizedValue("forms-news-gotoMyItems");
                    break;

                case ClientActionType.OpenMap:
                case ClientActionType.MobileOpenMap:
                    SetGotoButtonData_OpenMap(action);
                    break;

                case ClientActionType.MobileOpenMapTowers:
                    SetGotoButtonData_OpenMapTowers(action);
                    break;
                    
                case ClientActionType.MobileOpenTournament:
                    SetGotoButtonData_OpenTournament();
                    break;
                    
                case ClientActionType.OpenTechnologyTree:
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoTechnology");
                    break;
                case ClientActionType.MobileOpenRating:
                    // ArgInt selects the rating kind. Kind 0 also needs ArgInt2 as the period,
                    // matching OpenRatingsForm, which opens the own-rating form for 0.
                    if (action.ArgInt == null)
                    {
                        Log.Error("NO SPECIFICATION OF KIND RATING !");
                        return;
                    }
                    if (action.ArgInt == 0 && action.ArgInt2 == null)
                    {
                        Log.Error("NO PERIOD OF RATINGS !");
                        return;
                    }
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoRating");
                    break;
                case ClientActionType.MobileOpenAlliance:
                    SetGotoButtonData_OpenAlliance();
                    break;
                case ClientActionType.MobileOpenProfile:
                    // A profile tab index is required here, although the base OpenUserProfileForm
                    // ignores it.
                    if (action.ArgInt == null)
                    {
                        Log.Error("NO INDEX OF PROFILE TAB !");
                        return;
                    }
                    ShowGoto.Set(true);
                    ButtonText.SetLocalizedValue("forms-news-gotoProfile");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// _allianceId is assigned only when the user has an alliance. Otherwise any value from an
        /// earlier refresh stays, and the button follows it.
        /// </summary>
        protected void SetGotoButtonData_OpenAlliance()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
                if (user.Alliance.HasAlliance)
                    _allianceId = user.Alliance.Id;
            ShowGoto.Set(_allianceId > 0);
            if (ShowGoto.Value)
                ButtonText.SetLocalizedValue("forms-news-gotoAllianceForm");
        }

        /// <summary>
        /// Takes the first tournament state when the list exists and is non-empty. If not,
        /// _tournamentRef keeps its earlier value, and ShowGoto follows whether it refers to a
        /// state.
        /// </summary>
        protected void SetGotoButtonData_OpenTournament()
        {
            using (var user = AppModel.ReadUserOrUseCurrent())
                if (user.GlobalEvents.Tournaments != null)
                {
                    var qs = user.GlobalEvents.Tournaments.FirstOrDefault();
                    if (qs != null)
                        _tournamentRef = new UserRef<QuestState>(user, qs);
                }
            ShowGoto.Set(!_tournamentRef.IsNull);
            if (ShowGoto.Value)
                ButtonText.SetLocalizedValue("forms-news-gotoTournamentForm");
        }

        /// <summary>
        /// Works like the plain map case: the button shows only when the user has a map position.
        /// It also turns the button Purple.
        /// </summary>
        protected void SetGotoButtonData_OpenMapTowers(ClientAction action)
        {
            bool curentUserPosExist;
            using (var user = AppModel.ReadUserOrUseCurrent())
                curentUserPosExist = user.MapPos != null;
            ShowGoto.Set(curentUserPosExist);
            if (curentUserPosExist)
            {
                ButtonText.SetLocalizedValue("forms-news-gotoMap");
                ButtonGotoColor.Set((int) ButtonGotoColors.Purple);
            }
        }

        protected void SetGotoButtonData_OpenMap(ClientAction action)
        {
            bool curentUserPosExist;
            using (var user = AppModel.ReadUserOrUseCurrent())
                curentUserPosExist = user.MapPos != null;
            ShowGoto.Set(curentUserPosExist);
            if (curentUserPosExist)
                ButtonText.SetLocalizedValue("forms-news-gotoMap");
        }

        protected void SetGotoButtonData_OpenQuest(ClientAction action)
        {
            // Without a prototype id, the method returns and leaves ShowGoto and the label
            // unchanged.
            if (action.ArgInt == null)
                return;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var qs = user.Quests.OpenedStates.FirstOrDefault(i => i.PrototypeId == action.ArgInt);
                var quest = user.Quests.GetByPrototype(action.ArgInt.Value);
                // Shown only when the prototype exists and its opened state is New or
                // InProgress. Finished quests get no button.
                ShowGoto.Set(quest != null && qs != null && (qs.StateId == QuestStateId.New || qs.StateId == QuestStateId.InProgress));
                // The label is set even when the button is hidden.
                ButtonText.SetLocalizedValue("forms-news-buttonAction-gotoQuest");
            }
        }

        /// <summary>
        /// Shows the button when the user's sector has a building of type ArgInt. The label joins
        /// the localized "open" text, a space and the static object type name. When hidden, the
        /// label is empty.
        /// </summary>
        protected virtual void SetGotoButtonData_OpenBuilding(ClientAction action)
        {
            if (action.ArgInt == null)
            {
                return;
            }
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                ShowGoto.Set(action.ArgInt != null && user.Sector.GetBuildingByType(action.ArgInt.Value) != null);
            }
            ButtonText.Set( ShowGoto ? Localizer.Instance.Localize("controls-actionPanel-training-open") + " " + StaticData.GetObjectType(action.ArgInt.Value).Name : string.Empty);
        }

        /// <summary>
        /// Expects Index + 1 to be inside GlobalMessages, which ShowNext checks for the view. Opens
        /// a new NewsForm state rather than changing the current one.
        /// </summary>
        public virtual void OnNext()
        {
            using (var user = AppModel.ReadUser())
            {
                var nextMessage = user.Messages.GlobalMessages[CurrentState.Index + 1];
                AppViewModel.Forms.Open(FormType.NewsForm, new State { Message = nextMessage, Index = CurrentState.Index + 1});
            }
        }

        public void OnDiscuss()
        {
            // An empty discussion link falls back to a default link taken from localization.
            var link = CurrentState.Message.Discussion.DiscussionLink;
            if (string.IsNullOrEmpty(link))
            {
                Application.OpenURL(Localizer.Instance.Localize("forms-news-discussionLink"));
                return;
            }
            Application.OpenURL(link);
        }

        /// <summary>
        /// Performs the navigation whose button SetGotoButtonData prepared. The action is read
        /// again from CurrentState at press time.
        /// </summary>
        public void OnGoto()
        {
            var action = CurrentState.Message.ActionOnRead;
            if (action == null)
                return;

            switch (action.Type)
            {
                case ClientActionType.MobileOpenBuilding:
                case ClientActionType.OpenBuilding:
                    OnGoto_OpenBuilding(action);
                    break;
                case ClientActionType.MobileOpenQuest:
                case ClientActionType.OpenQuest:
                    OnGoto_OpenQuest(action);
                    break;
                case ClientActionType.OpenUrl:
                    Application.OpenURL(action.ArgStr);
                    break;
                case ClientActionType.MobileOpenBank:
                case ClientActionType.OpenBank:
                    AppViewModel.Forms.Open(FormType.BankForm);
                    break;
                case ClientActionType.OpenUnitShop:
                    OnGoto_OpenUnitShop(action);
                    break;
                case ClientActionType.OpenBuildingShop:
                    AppViewModel.Forms.Open(FormType.BuildingShopForm);
                    break;
                case ClientActionType.MobileOpenBlackMarket:
                    // ArgInt is cast to a Categories tab, with 0 when it is absent. The same
                    // applies to my items below.
                    AppViewModel.Forms.Open(FormType.BlackMarketForm,
                            new BlackMarketBaseContext.State(
                                (Categories)(action.ArgInt == null ? 0 : action.ArgInt.Value)));
                    break;
                case ClientActionType.MobileOpenMyItems:
                    AppViewModel.Forms.Open(FormType.MyItemsForm,
                            new MyItemsBaseContext.State((Categories) (action.ArgInt == null ? 0 : action.ArgInt.Value)));
                    break;
                case ClientActionType.OpenMap:
                case ClientActionType.MobileOpenMap:
                    OnGoto_OpenMap(action);
                    break;
                case ClientActionType.MobileOpenMapTowers:
                    OnGoto_OpenMapTower(action);
                    break;
                case ClientActionType.OpenTechnologyTree:
                    OnGoto_OpenTechnologyTree(action);
                    break;
                case ClientActionType.MobileOpenRating:
                    OpenRatingsForm(action.ArgInt, action.ArgInt2);
                    break;
                case ClientActionType.MobileOpenAlliance:
                    // Relies on _allianceId having been set during refresh. Otherwise the press
                    // does nothing.
                    if (_allianceId > 0)
                        AppViewModel.Forms.Open(FormType.EmbassyForm,
                            new EmbassyContext.State {TabToOpen = EmbassyContext.Tab.AllianceInfo});
                    break;
                case ClientActionType.MobileOpenProfile:
                    OpenUserProfileForm(action.ArgInt);
                    break;
                case ClientActionType.OpenGift:
                    AppViewModel.Forms.Open(FormType.TreasureBoxForm);
                    break;

                case ClientActionType.MobileOpenTournament:
                    // More than one tournament opens the selector. Otherwise the tournament form
                    // gets the reference stored during refresh.
                    int tournamentsCount;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                        tournamentsCount = user.GlobalEvents.Tournaments.Count;
                    if (tournamentsCount > 1)
                        AppViewModel.Forms.Open(FormType.TournamentSelectorForm);
                    else
                        AppViewModel.Forms.Open(FormType.TournamentForm, new TournamentContext.State() { TournamentUserRef = _tournamentRef});
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns when the user has no building of type ArgInt. The gem activator and radar
        /// station open their own forms, using ArgInt2 as the tab, and do nothing when ArgInt2 is
        /// absent. Every other building opens through OpenBuilding.
        /// </summary>
        private static void OnGoto_OpenBuilding(ClientAction action)
        {
            if (action.ArgInt == null)
                return;
            SceneObject building;
            using (var user = AppModel.ReadUser())
            {
                building = user.Sector.GetBuildingByType(action.ArgInt.Value);
                if (building == null)
                    return;
            }

            if (action.ArgInt == SceneObjectTypeId.GemActivator)
            {
                if (action.ArgInt2 != null)
                    AppViewModel.Forms.Open(FormType.GemsForm,
                        new GemsFormContext.State {TabToOpen = (GemsFormContext.Tab) action.ArgInt2.Value});
                return;
            }

            if (action.ArgInt == SceneObjectTypeId.RadarStation)
            {
                if (action.ArgInt2 != null)
                    AppViewModel.Forms.Open(FormType.RadarForm,
                        new RadarContext.State((RadarContext.Tab) action.ArgInt2.Value));
                return;
            }

            // A second read session is opened to tie the building to a user reference.
            using (var user = AppModel.ReadUser())
                AppViewModel.Forms.OpenBuilding(new UserRef<SceneObject>(user, building));
        }

        /// <summary>
        /// A treasure-category quest whose opened state is New or InProgress opens the treasure
        /// box. Every other case opens quest info on the opened state, which may be null when none
        /// matches.
        /// </summary>
        private static void OnGoto_OpenQuest(ClientAction action)
        {
            if (action.ArgInt == null)
                return;
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var quest = user.Quests.GetByPrototype(action.ArgInt.Value);
                var qs = user.Quests.OpenedStates.FirstOrDefault(i => i.PrototypeId == action.ArgInt.Value);

                if (quest.CategoryId == QuestCategoryId.Treasure && qs != null && (qs.StateId == QuestStateId.New || qs.StateId == QuestStateId.InProgress))
                    AppViewModel.Forms.Open(FormType.TreasureBoxForm);
                else 
                    AppViewModel.Forms.Open(FormType.QuestInfoForm, new QuestInfoContext.State(UserRef.Make(user, qs)));
            }
        }

        private static void OnGoto_OpenUnitShop(ClientAction action)
        {
            // ArgInt2 picks the unit shop tab, with 0 when absent. ArgInt is not used.
            var tab = (UnitShopBaseContext.Tab) (action.ArgInt2 == null ? 0 : action.ArgInt2.Value);
            AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
        }

        private static void OnGoto_OpenMap(ClientAction action)
        {
            OnOpenMap(action, false);
        }

        private static void OnGoto_OpenMapTower(ClientAction action)
        {
            OnOpenMap(action, true);
        }

        /// <summary>
        /// Missing coordinates become 0: ArgInt 5 with ArgInt2 null gives MapPos(5, 0). The second
        /// argument is 1 for towers and 0 otherwise. The news form is then closed.
        /// </summary>
        private static void OnOpenMap(ClientAction action, bool isTower)
        {
            AppViewModel<MainSceneManager>.Impl.OpenMap(
                new MapPos(action.ArgInt == null ? 0 : action.ArgInt.Value, action.ArgInt2 == null ? 0 : action.ArgInt2.Value),
                isTower ? 1 : 0);
            AppViewModel.Forms.Close();
        }

        /// <summary>
        /// ArgInt must be present, but its value is not used. The tech tree tab is always
        /// TechTree1.
        /// </summary>
        private static void OnGoto_OpenTechnologyTree(ClientAction action)
        {
            if (action.ArgInt == null)
                return;
            AppViewModel.Forms.Open(FormType.ScientificCenterForm,
                    new ScientificCenterContext.State
                    {
                        TabToOpen = ScientificCenterContext.Tab.TechTree1
                    });
        }


        /// <summary>
        /// Overridable. This version ignores argInt and opens the current user's info form.
        /// </summary>
        protected virtual void OpenUserProfileForm(int? argInt)
        {
            AppViewModel.Forms.Open(FormType.CurrentUserInfoForm);
        }

        private static void OpenRatingsForm(int? argInt, int? argInt2)
        {
            // Only a non-null 0 opens the user's own rating, using the period from argInt2. With
            // no period, nothing opens.
            if ( argInt == 0 && argInt != null)
            {
                if (argInt2 == null)
                    return;
                AppViewModel.Forms.Open(FormType.OwnRatingForm,
                    new OwnRatingContext.State
                    {
                        UserId = AppModel.UserId,
                        Period = (RatingPeriod)argInt2.Value
                    });
            }
            else
            {
                // Any other kind, including null, opens the ratings form in alliance ratings mode.
                AppViewModel.Forms.Open(FormType.RatingsForm,
                    new RatingsContext.State
                    {
                        ViewMode = RatingsContext.ViewMode.AllincesRatings
                    });
            }
        }
    }
}
