using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.Tournaments;
using Assets.Mobile.Views.Base.Forms;
using Game.Tests.Start;
using Xunit;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Tournaments and ratings: the screens opened as the program opens them after the login,
    /// their commands run as their buttons run them, against the game server stand-in.
    /// </summary>
    public class TournamentsTests
    {
        [Fact]
        public void RatingsListTheTopAndOpenTheOwnRating() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // A quest's go-to button opens the ratings with no state; the personal tab loads the top.
            var ratings = session.OpenForm<RatingsContext>(FormType.RatingsForm);
            session.Until(() => ratings.PersonalRatings.RatingItems.Count == 3);
            Assert.Equal(5400, AppModel.Ratings[RatingPeriod.ThisWeek, RatingType.UserAttacker].Items[0].Points);

            // Its "my rating" button opens the own rating with the user and the period.
            ratings.PersonalRatings.ShowMyRating();
            session.Frames(3);
            var own = LoggedIn.Opened<OwnRatingForm>(f => f.IsOpened).Context;
            session.Until(() => own.RatingSimpleContext.OwnRatingItems.Count == 4);
            Assert.Contains(session.Server.Requests, r => r.Method == "Rating.GetUserRatingsWithPosition" && r.Body == AppModel.UserId.ToString());
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheAlliancesTabListsTheAlliancesAndFindsOneByName() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            var ratings = session.OpenForm<RatingsContext>(FormType.RatingsForm);
            ratings.TabIndex.Set((int)RatingsContext.ViewMode.AllincesRatings);
            var alliances = ratings.AlliancesData;
            session.Until(() => alliances.RatingItems.Count == 2);

            // The search field's text is what the search asks for.
            alliances.SearchText.Set("Salt");
            alliances.OnAllianceSearch();
            session.Until(() => alliances.RatingItems.Count == 1);
            Assert.Equal(512, alliances.RatingItems.List[0].AllianceId);
            Assert.Contains("\"n\":\"salt\"", session.Server.Requests.Single(r => r.Method == "Rating.FindAlliances").Body);
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void TheEventsListTheTournamentsAndATournamentOpensWithItsProgress() => Isolated.Run(() => LoggedIn.Run(session =>
        {
            // The events' button opens the event list with no state; a tournament's row opens it.
            var events = session.OpenForm<MilitaryTournamentSelectorContext>(FormType.TournamentSelectorForm);
            session.Until(() => events.Tournaments.Count == 2);
            Assert.False(events.NoEvents.Value);

            events.Tournaments.List[0].Click();
            session.Frames(3);
            var tournament = MapTests.Form<MilitaryTournamentContext>(FormType.TournamentForm);
            session.Until(() => tournament.TitleText.Value == "Week of battles");

            // Its personal rating tab loads the tournament league's top.
            tournament.Tabs.Index = (int)TournamentContext.Tab.PersonalRating;
            var personal = (TournamentPersonalRatingsContext)tournament.Tabs[(int)TournamentContext.Tab.PersonalRating];
            session.Until(() => personal.RatingList.Count == 3);
            Assert.Contains(session.Server.Requests, r => r.Method == "Rating.GetUsersTournamentRating" && r.Body.Contains("\"i\":7001"));
            Assert.Empty(session.Errors);
        }));

        [Fact]
        public void AnAllianceTournamentCountsAMemberWhoWasNoTraineeAtItsMiddle() => Isolated.Run(() => LoggedIn.Run(server => ShopTests.SignInWith(server, signIn => signIn["q"].AsArray().First(q => (int)q["i"] == 7001)["at"] = true), session =>
        {
            // The user leads an alliance and never was a trainee: the week of battles, made an
            // alliance tournament, counts the user with its reward and warns of nothing.
            var events = session.OpenForm<MilitaryTournamentSelectorContext>(FormType.TournamentSelectorForm);
            session.Until(() => events.Tournaments.Count == 2);
            events.Tournaments.List[0].Click();
            session.Frames(3);
            var tournament = MapTests.Form<MilitaryTournamentContext>(FormType.TournamentForm);
            session.Until(() => tournament.TitleText.Value == "Week of battles");

            // The description tab reads its quest once it is shown again.
            tournament.Tabs.Index = (int)TournamentContext.Tab.PersonalRating;
            tournament.Tabs.Index = (int)TournamentContext.Tab.Description;
            var info = (TournamentInfoContext)tournament.Tabs[(int)TournamentContext.Tab.Description];
            session.Until(() => info.InProgressInfo.Value != null);
            var progress = info.InProgressInfo.Value.Progress;
            Assert.Equal((int)TournamentMultiplierDisplayState.IsActiveAllianceMemberWithReward, progress.StateId.Value);
            Assert.Equal(string.Empty, progress.AdditionalWarning.Value);
            Assert.Empty(session.Errors);
        }));
    }
}
