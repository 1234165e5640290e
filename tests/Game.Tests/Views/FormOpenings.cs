using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Mobile.ViewModel.Base.Forms.AggressivePackItems;
using Assets.Mobile.ViewModel.Base.Forms.AnotherClanFlags;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.Tournaments;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Military.Forms.Emitters;
using Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;

namespace Game.Tests.Views
{
    /// <summary>
    /// The forms, and the first popups, that their openers give a state (from the signed-in
    /// user's data) and that no area declares.
    /// </summary>
    public sealed class FormOpenings : IScreenStates
    {
        public IEnumerable<ScreenOpening> Openings
        {
            get
            {
                // The main scene's pack button, for a single first-deposit pack (AggressivePackButtonContext).
                yield return Open(FormType.AggressivePackItemsForm, () => new AggressivePackFormContext.State { ShowBackButton = true });
                // An alliance city's "flags" (AllianceCityShortInfoContext.OnFlagClick), for another alliance.
                yield return Open(FormType.AnotherClanFlagsForm, () => new AnotherClanFlagsContext.State { AllianceId = 502 });
                // An upgrading fortification's "boost" (FortificationInfoContext.OnBoostClick).
                yield return Open(FormType.BoostForm, () => new BoostContext.State(Tower(1), TowerFortificationTypeId.Artillery));
                // A tower's "in tower" on the map (MilitaryGlobalMapTowerMenuContext.OpenEmitterInfoForm).
                yield return Open(FormType.EmitterInfoForm, () => new MilitaryEmitterInfoContext.State { LocationRef = Tower() });
                // The emitter's "send antigen" (EmitterInfoTabContext).
                yield return Open(FormType.SendAntigenForm, () => new SendAntigenContext.State { LocationRef = Tower() });
                // A fortification of the emitter (FortificationsItemContext.OnClick).
                yield return Open(FormType.FortificationInfoForm, () => new FortificationInfoContext.State { LocationRef = Tower(), FortificationTypeId = TowerFortificationTypeId.Infantry });
                // The building shop's outside building, not yet built (MilitaryExternalBuildingShopItemContext).
                yield return Open(FormType.ExternalBuildingForm, () => new MilitaryExternalBuildingFormContext.State { BuildingType = StaticData.Current.ExternalSlotsData.BuildingTypes.First() });
                // A quest's "go to" the gems' activation (MilitaryQuestTransferContext).
                yield return Open(FormType.GemsForm, () => new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation });
                // A sector's "send resources" on the map (SendResourcesContext.CheckAndOpenSendResources;
                // the context is internal to the game).
                yield return Open(FormType.SendResourcesForm, () =>
                {
                    var state = Activator.CreateInstance(typeof(FormType).Assembly.GetType("Assets.Mobile.ViewModel.Base.Forms.SendResources.SendResourcesContext+State"));
                    state.GetType().GetField("TargetUserId").SetValue(state, AppModel.UserNotes[2001].Id);
                    return state;
                });
                // A ticket of the support list (SupportTicketListItem.OnClick), one that the user sent.
                yield return Open(FormType.SupportDialogForm, () =>
                {
                    var support = AppViewModel.KayakoSupport;
                    return support.Client.Ticket.CreateTicket(support.Department, "Gold pack", "Paid but got nothing.", support.User,
                        1, null, null, "en", new Dictionary<string, string>(), "");
                });
                // A sector's "skin info" on the map, for a player whose temporary skin is on (MilitaryGlobalMapSectorMenuContext.OpenSkinInfo).
                yield return Open(FormType.TemporarySkinInfoForm, () => new TemporarySkinInfoFormContext.State { Note = AppModel.UserNotes[2004], IsBuyable = true });
                // A tournament's row of the events (GlobalEventTournamentItemContext).
                yield return Open(FormType.TournamentForm, () =>
                {
                    using (var user = AppModel.ReadUser())
                        return new TournamentContext.State { TournamentUserRef = UserRef.Make(user, TournamentHelper.GetTournamentsToShow(user).First()) };
                });
                // The auth server's question which account to play (AskQuestionPopupManager.AskAccount).
                yield return Open(PopupType.AccountSelectionPopup, () => new AccountSelectionContextState
                {
                    QuestionParams = new AskQuestionParams
                    {
                        Id = 2,
                        SelectAccountData = new AskQuestionSelectAccount { ClusterId = AppModel.Auth.GetCurrentClusterId().Value, Title = (LocalizedText)"Choose", Description = (LocalizedText)"Which game?" },
                        Options = new List<QuestionOption>
                        {
                            new QuestionOption { OptionId = 1, SendResult = true, SelectAccountData = new QuestionOptionSelectAccount { UserId = AppModel.UserId } },
                            new QuestionOption { OptionId = 2, SendResult = true, SelectAccountData = new QuestionOptionSelectAccount { CreateNew = true } },
                            new QuestionOption { OptionId = 3, SendResult = true, TextData = new QuesionOptionText { Text = (LocalizedText)"Cancel" } }
                        }
                    },
                    ClusterId = AppModel.Auth.GetCurrentClusterId().Value,
                    OnOptionSelected = (option, incognito) => { }
                });
            }
        }

        private static ScreenOpening Open(System.Enum screen, System.Func<object> state)
        {
            return new ScreenOpening { Screen = screen, State = state };
        }

        /// <summary>
        /// The alliance's first tower (or the one at that index), loaded as the tower's menu loads
        /// it (GetOwnLocationsCmd).
        /// </summary>
        private static UserRef<Location> Tower(int index = 0)
        {
            long id;
            using (var user = AppModel.ReadUser())
                id = user.Alliance.Towers.OccupiedTowerIds.ElementAt(index);
            var done = false;
            new GetOwnLocationsCmd(new List<long> { id }).IfFinished(c => done = true).Execute();
            for (var frame = 0; frame < 300 && !done; frame++)
                Program.RunFrames(1, null, 30);
            using (var user = AppModel.ReadUser())
                return UserRef.Make(user, user.Locations[id]);
        }
    }
}
