/*
 * Builds the global-map popup for a tower. It inherits the shared alliance-sector menu behaviour
 * and supplies the tower-specific parts: owner display, view header, embassy tab, button set and
 * the "go into tower" action. OnRefresh resolves the occupying alliance through
 * AppModel.AllianceNotes and fills the owner fields. GetButtonsState picks the button layout by
 * comparing the occupant with the user's alliance and with StaticData's BraredexAllianceId.
 * OnInTowerClicked first loads the tower through GetOwnLocationsCmd, and only after that command
 * succeeds does it read the location from the user model and open the emitter info form.
 */
using System;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
    using System.Collections.Generic;
    using Core;
    using Core.Model;
    using Core.Model.Gameplay;
    using Core.Model.Gameplay.Alliances;
    using Core.Model.Gameplay.Locations;
    using Core.Model.Gameplay.Locations.Towers;
    using Core.Model.Gameplay.Map;
    using Core.Model.Gameplay.Static;
    using Core.ViewModel;
    using Core.ViewModel.Common.Contextes.Core;
    using Core.ViewModel.Common.Misc;
    using Core.ViewModel.Common.Navigation;
    using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
    using Forms.Embassy;
    using Forms.Embassy.Emblem;
    using Forms.Emitters;
    using Helpers;

    public class GlobalMapTowerMenuContext : GlobalMapAllianceSectorMenuContext
    {
        /// <summary>
        /// True only when the occupying alliance has a note with a non-null Name. The view can use
        /// it to show or hide the owner block.
        /// </summary>
        public readonly BoolProperty HasOwner = new BoolProperty(false);
        public readonly StringProperty AvatarAbr = new StringProperty();

        protected override bool NullableState
        {
            get { return false; }
        }

        /// <summary>
        /// A missing occupant id, a missing note or a nameless note all count as no owner. In that
        /// case the name and short name are cleared, and AllianceEmblem keeps whatever it last
        /// held.
        /// </summary>
        protected override void OnRefresh(UserReadGuard user)
        {
            var allianceNote = Note.OccupantAllianceId != null
                ? AppModel.AllianceNotes[Note.OccupantAllianceId.Value]
                : null;

            var hasOwner = allianceNote != null && allianceNote.Name != null;
            HasOwner.Set(hasOwner);
            OwnerName.Set(!hasOwner ? string.Empty : allianceNote.Name);
            AvatarAbr.Set(!hasOwner ? string.Empty : allianceNote.ShortName);
            if (!hasOwner) return;

            var emblem = new AllianceEmblemData().Set(allianceNote.Logo, allianceNote.Id);
            AllianceEmblem.Set(emblem, allianceNote.Name);
        }

        /// <summary>
        /// The cached LocationView is rebuilt only when none exists yet or when it was built for a
        /// different tower id.
        /// </summary>
        protected override bool IsViewChanged()
        {
            return View.Value == null || View.Value.TowerId != Note.Id;

        }

        /// <summary>
        /// The header joins the tower name with a localized level string, e.g. a level 3 tower
        /// gives "&lt;Name&gt; &lt;text for level 3&gt;". The map position is formatted through
        /// LocationsHelper.
        /// </summary>
        protected override LocationView GetView()
        {
            return new LocationView
            {
                TowerId = Note.Id,
                Name = string.Format("{0} {1}", Note.Name, Core.Model.Common.Localization.Localizer.Instance.Localize("forms-emitterInfo-header-level", Note.TowerInfo.Level)),
                MapPos = LocationsHelper.GetMapPosString(Note.MapPos)
            };
        }

        /// <summary>
        /// The embassy opens on the alliance info tab when this tower is among the user's alliance
        /// occupied towers. Otherwise it opens on the alliances list.
        /// </summary>
        protected override EmbassyContext.State GetStateToOpenEmbassy()
        {
            bool isTowerOccupiedInAlliance;
            // The user guard is released before the state object is built, so the embassy form
            // opens without holding it.
            using (var user = AppModel.ReadUserOrUseCurrent())
            {
                var occupiedTowers = user.Alliance.Towers.OccupiedTowerIds;
                isTowerOccupiedInAlliance = user.Alliance != null &&
                                            user.Alliance.HasAlliance &&
                                            occupiedTowers != null &&
                                            occupiedTowers.Count != 0 &&
                                            occupiedTowers.Contains(Note.Id);
            }
            return new EmbassyContext.State
            {
                TabToOpen = isTowerOccupiedInAlliance ? EmbassyContext.Tab.AllianceInfo : EmbassyContext.Tab.Alliances,
            };
        }

        /// <summary>
        /// The menu treats a note without TowerInfo as unavailable. GetView depends on
        /// TowerInfo.Level, so it needs this check to pass.
        /// </summary>
        protected override bool IsNoteAvailable()
        {
            return Note.TowerInfo != null;
        }

        protected override ButtonStates GetButtonsState(UserReadGuard user)
        {
            // Unoccupied towers and towers held by any other alliance keep the Foreigh layout.
            var result = ButtonStates.Foreigh;
            if (Note.OccupantAllianceId == null) return result;
            // The user's own alliance is checked first, so Own wins over the BraredexAllianceId
            // match below.
            if (user.Alliance != null && Note.OccupantAllianceId == user.Alliance.UserAllianceId)
            {
                result = ButtonStates.Own;
            }
            else if (StaticData.Current.BraredexAllianceId != null && Note.OccupantAllianceId == StaticData.Current.BraredexAllianceId)
            {
                // HideAll is used for the alliance whose id matches
                // StaticData.Current.BraredexAllianceId.
                result = ButtonStates.HideAll;
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless IsPreparationSucces passes. The UI is blocked when the command
        /// starts and unblocked when it finishes, whether or not it succeeded.
        /// </summary>
        public void OnInTowerClicked()
        {
            if (!IsPreparationSucces()) return;

            var ids = new List<long> { Note.Id };
            new GetOwnLocationsCmd(ids)
                .IfStarting(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfOk(cmd =>
                {

                    // The location is read only after the command reports Ok, so user.Locations is
                    // looked up after the fetch for this tower id has completed.
                    UserRef<Location> locationRef;
                    using (var user = AppModel.ReadUserOrUseCurrent())
                    {
                        locationRef = new UserRef<Location>(user, user.Locations[Note.Id]);
                    }
                    OpenEmitterInfoForm(locationRef);
                })
                .IfFinished(cmd => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        /// <summary>
        /// Virtual, so a derived context can open a different form for the same location reference.
        /// </summary>
        protected virtual void OpenEmitterInfoForm(UserRef<Location> locationRef)
        {
            AppViewModel.Forms.Open(FormType.EmitterInfoForm, new EmitterInfoContext.State
            {
                LocationRef = locationRef
            });
        }
    }
}
