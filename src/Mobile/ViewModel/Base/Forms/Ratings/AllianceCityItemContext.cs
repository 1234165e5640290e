/*
 * A single alliance-city row in the rating and search lists. It can be filled from a city search
 * result or from an alliance note. Both Set overloads cache the user's own alliance city id, map
 * placement and trial status, plus the target alliance and city ids. They then fill display
 * properties from the cached alliance and location notes, stopping early when a note is missing.
 * The click handlers later use that cached state without reading the user again. Spy and attack
 * pass through tournament validation first. Send then checks placement, trial status and novice
 * protection on both cities before opening the troops-sending form. The avatar and city clicks
 * open the alliance form or the map.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.AllianceDescription;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class AllianceCityItemContext : SimpleContext,
        ISettableContext2<CitySearchItem>,
        ISettableContext2<AllianceNote>
    {
        long _allianceId;
        long _allianceCityId;
        /// <summary>
        /// The user's own alliance city id. It is written only when that id is non-null; otherwise
        /// it keeps its previous value, which is 0 on a fresh instance.
        /// </summary>
        long _allianceCityIdYours;
        /// <summary>
        /// Stays null until a location note for the city is found. OnAllianceCityClick does nothing
        /// while it is null.
        /// </summary>
        MapPos _allianceCityMapPos;

        /// <summary>
        /// These two flags are captured during Set because Send runs later from a click, with no
        /// user guard at hand.
        /// </summary>
        private bool IsUserOnMap { get; set; }
        private bool IsTrialUser { get; set; }

        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly StringProperty ClanCityName = new StringProperty();
        public readonly StringProperty Distance = new StringProperty();
        public readonly StringProperty Realm = new StringProperty();

        public readonly IntProperty AvatarIndex = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        /// <summary>
        /// Reflects whether the user's own alliance has a city, not the listed alliance. Send
        /// refuses every order when it is false.
        /// </summary>
        public readonly BoolProperty HasAllainceCity = new BoolProperty();
        public readonly BoolProperty IsAllianceMember = new BoolProperty();
        public readonly BoolProperty ActionsEnable = new BoolProperty();
        public readonly BoolProperty HasEffects = new BoolProperty();

        /// <summary>
        /// Fills the row from a search result. Fields that depend on the alliance note or the city
        /// note keep their earlier values when the matching note is not cached.
        /// </summary>
        public void Set(UserReadGuard user, CitySearchItem data)
        {
            HasAllainceCity.Set(user.Alliance.City.HasAllianceCity);
            if (user.Alliance.City.Id != null)
            {
                _allianceCityIdYours = (long) user.Alliance.City.Id;
            }
            IsUserOnMap = user.MapPos != null;
            IsTrialUser = user.Alliance.UserIsTrial;
            // Marks the row as the user's own alliance. OnAvatarClick uses this to choose between
            // the embassy form and the alliance description form.
            IsAllianceMember.Set(user.Alliance.Id == data.AllianceId);

             _allianceId = data.AllianceId;
            _allianceCityId = data.CityId;

            AllianceNote.Set(user, _allianceId, true);

            var allianceNote = AppModel.AllianceNotes[_allianceId];
            if (allianceNote == null)
            {
                return;
            }
            // True when the user's alliance tactics report any active effects against this
            // alliance note; a null or empty result gives false.
            HasEffects.Set(
                !user.Alliance.Tactics.GetActiveEffects(allianceNote).IsNullOrEmpty()
                );

            EmblemContext.Set(AllianceNote.Logo, _allianceId, allianceNote.Name);
            var cityNote = AppModel.LocationNotes[data.CityId];
            if (cityNote == null)
            {
                return;
            }

            _allianceCityMapPos = cityNote.MapPos;

            ClanCityName.Set(cityNote.Name);
            // Distance is measured from the user's position to the position carried in the search
            // item, not to the position in the city note.
            Distance.Set(AppViewModel.AppView.MapHelper.GetDistanceString(user.MapPos, data.CityMapPos));
            // Influence is rounded to a whole number before formatting. Math.Round uses banker's
            // rounding by default, so 2.5 gives 2 and 3.5 gives 4.
            Realm.Set(FormatHelper.FormatNumber((long)Math.Round(data.Influence), 1000));
            // Row actions are disabled while the user's own alliance is being deleted.
            // SetButtonsActivity can override this later.
            ActionsEnable.Set(!user.Alliance.DeletionInProgress);
            AvatarIndex.Set(AllianceCityHelper.GetCityStateIndex(cityNote));
            Level.Set(cityNote.CityInfo.Level);
        }

        /// <summary>
        /// Fills the row from an alliance note; a null note changes nothing. Unlike the
        /// search-result overload, it never sets Realm or AvatarIndex.
        /// </summary>
        public void Set(UserReadGuard user, AllianceNote allianceNote)
        {
            if (allianceNote == null)
            {
                return;
            }
            HasEffects.Set(
                !user.Alliance.Tactics.GetActiveEffects(allianceNote).IsNullOrEmpty()
                );

            if (user.Alliance.City.Id != null)
            {
                _allianceCityIdYours = (long) user.Alliance.City.Id;
            }
            IsUserOnMap = user.MapPos != null;
            IsTrialUser = user.Alliance.UserIsTrial;
            IsAllianceMember.Set(user.Alliance.Id == allianceNote.Id);

            _allianceId = allianceNote.Id;
            // An alliance with no city gets city id 0, and the method returns before any city
            // fields are filled.
            _allianceCityId = allianceNote.AllianceCityId == null
                ? 0
                : (long) allianceNote.AllianceCityId;

            AllianceNote.Set(user, allianceNote, true);

            HasAllainceCity.Set(user.Alliance.City.HasAllianceCity);

            EmblemContext.Set(AllianceNote.Logo, _allianceId, allianceNote.Name);

            if(allianceNote.AllianceCityId == null)
            {
                return;
            }
            var cityNote = AppModel.LocationNotes[(long)allianceNote.AllianceCityId];
            if (cityNote == null)
            {
                return;
            }

            _allianceCityMapPos = cityNote.MapPos;
            
            ClanCityName.Set(cityNote.Name);
            // Here the distance uses the city note's position, because there is no search item to
            // take it from.
            Distance.Set(AppViewModel.AppView.MapHelper.GetDistanceString(user.MapPos, cityNote.MapPos));
            ActionsEnable.Set(!user.Alliance.DeletionInProgress);
            Level.Set(cityNote.CityInfo.Level);
        }

        /// <summary>
        /// Lets the owning list turn the row's action buttons on or off, replacing the value Set
        /// computed.
        /// </summary>
        public void SetButtonsActivity(bool value)
        {
            ActionsEnable.Set(value);
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure shows a red message box and stops:
        /// user not on the map, user on trial, own alliance has no city, own city under novice
        /// protection, target city under novice protection.
        /// </summary>
        void Send(TroopsOrderId orderId, TroopsKindId kindId)
        {
            if (!IsUserOnMap)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("message_userIsNotPlacedOnMap"),
                    DialogResult.Ok,
                    true, null, null, null, false, ButtonColor.Red);
                return;
            }
            if (IsTrialUser)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("AllianceCity_AllianceMemberIsOnTrialPeriod"),
                    DialogResult.Ok,
                    true, null, null, null, false, ButtonColor.Red);
                return;
            }
            if ((bool) HasAllainceCity)
            {
                if (AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(_allianceCityIdYours)) 
                {
                    AppViewModel.Dialogs.OpenMessageBox(
                        Localizer.Instance.Localize("popups-globalMapAllianceCityMenuContext-alerts-youBeginner"),
                        DialogResult.Ok,
                        true, null, null, null, false, ButtonColor.Red);
                    return;
                }
            }
            else
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popups-globalMapAllianceCityMenuContext-alerts-hasntAllianceCity"),
                    DialogResult.Ok,
                    true, null, null, null, false, ButtonColor.Red);
                return;
            }
            if (AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(_allianceCityId)) 
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("popups-globalMapAllianceCityMenuContext-alerts-beginner"),
                    DialogResult.Ok,
                    true, null, null, null, false, ButtonColor.Red);
                return;
            }
            // The target is given as the negated city id, with map object type UserOrLocation.
            // Example: city 42 is passed as TargetId -42.
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
                                                                {
                                                                    FilterSettings = 
                                                                        new TroopsFilterHelper.FilterSettings
                                                                            {
                                                                                OwnerId = AppModel.UserId,
                                                                                TargetId = -_allianceCityId,
                                                                                MapObjTypeId = MapObjectTypeId.UserOrLocation
                                                                            },
                                                                    Filter = new TroopsFilterHelper.Filter
                                                                                 {
                                                                                     CategoryFilter = TroopsFilterCategories.ThisUserAll,
                                                                                     KindIdfilter = kindId
                                                                                 },
                                                                    OrderId = orderId,
                                                                    SelectedSectorTroopsPayload =  null,
                                                                    SelectedBunkerTroops =  null
                                                                }
                                    );
        }

        void SendAttack()
        {
            // Attack sends every troop kind, while spy sends only recon troops with the
            // intelligence order.
            Send(TroopsOrderId.Attack, TroopsKindId.All); 
        }
        void SendSpy()
        {
           Send(TroopsOrderId.Intelligence, TroopsKindId.Recon);
        }

        protected void OnSpyClick()
        {
            // Tournament validation receives the action to run, with the flag false for spy and
            // true for attack. Reinforcement bypasses this validation and calls Send directly.
            TournamentHelper.ValidateAllianceCityActions(_allianceCityId, _allianceId, SendSpy, false);
        }

        protected void OnAttackClick()
        {
            TournamentHelper.ValidateAllianceCityActions(_allianceCityId, _allianceId, SendAttack, true);
        }

        protected void OnReinforcementClick()
        {
            Send(TroopsOrderId.Reinforcement, TroopsKindId.All);
        }

        protected void OnAvatarClick()
        {
            // Members of this alliance go to the embassy's alliance-info tab; anyone else sees the
            // public alliance description.
            if ((bool) IsAllianceMember)
            {
                AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State { TabToOpen = EmbassyContext.Tab.AllianceInfo});
            }
            else
            {
                AppViewModel.Forms.Open(FormType.AllianceDescriptionForm, new AllianceDescriptionContex.State {AllianceId = _allianceId});
            }
        }

        public void OnAllianceCityClick()
        {
            if (_allianceCityMapPos == null)
            {
                return;
            }

            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMapAlert"),
                DialogResult.Yes | DialogResult.No,
                true,
                result =>
                    {
                        // Any answer other than Yes, including closing the dialog, leaves the view
                        // unchanged.
                        if (result != DialogResult.Yes)
                        {
                            return;
                        }

                        // Opens the map centred on the city and then closes the current form.
                        AppViewModel<MainSceneManager>.Impl.OpenMap(_allianceCityMapPos, 0);
                        AppViewModel.Forms.Close();
                    }, 
                null, null, false, ButtonColor.Red);
        }
    }
}
