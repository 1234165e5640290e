/*
 * Fills a note card (name, map coordinates, type and avatar) from a user note, a location note or
 * a raid location, and opens the map at the note's position when its location is clicked. Each Set
 * overload records the position and NoteType. A null argument resets the card to placeholder text
 * and the Morgana avatar with NoteType -1. SetMorgana fills fixed display values without touching
 * the stored position or id. OnLocationClick reopens a user note by looking up its id in
 * AppModel.UserNotes, falls back to the stored position, then closes forms.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Raids.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class NoteContext : SimpleContext,
        ISettableContext<UserNote>, ISettableContext<LocationNote>, ISettableContext<RaidLocation>
    {
        private enum Type
        {
            UserNote,
            LocationNote,
            RaidLocationNote,
        }

        public readonly StringProperty Name = new StringProperty();
        public readonly StringProperty MapPosX = new StringProperty();
        public readonly StringProperty MapPosY = new StringProperty();
        /// <summary>
        /// Holds a Type value, or -1 after Reset; OnLocationClick reads it to pick how the map
        /// opens.
        /// </summary>
        public readonly IntProperty NoteType = new IntProperty();
        public readonly AvatarExtendedContext AvatarContext = new AvatarExtendedContext();

        private long _noteId;
        /// <summary>
        /// Position from the last Set; null gives "?" coordinates and makes location clicks do
        /// nothing.
        /// </summary>
        private Core.Model.Gameplay.Map.MapPos _noteMapPos;

        public void Set(UserNote note)
        {
            if (note != null)
            {
                NoteType.Set((int)Type.UserNote);

                Name.Set(note.SectorName);

                _noteMapPos = note.MapPos;
                // OnLocationClick uses this id to look the note up again.
                _noteId = note.Id;

                // User-note coordinates are shown only when its sector is Active on the map;
                // otherwise the card shows "?".
                SetMapPos(note.MapStateId == MapStateId.Active);

                AvatarContext.Set(note);
            }
            else
                Reset();
        }

        public void Set(LocationNote note)
        {
            if (note != null)
            {
                NoteType.Set((int)Type.LocationNote);

                Name.Set(LocationsHelper.GetLocationName(note));

                _noteMapPos = note.MapPos;
                _noteId = note.Id;

                // Location notes show coordinates whenever a position is present.
                SetMapPos();

                AvatarContext.Set(note);
            }
            else
                Reset();
        }

        public void Set(RaidLocation note)
        {
            if (note != null)
            {
                NoteType.Set((int)Type.RaidLocationNote);

                Name.Set(note.Type.Name);

                // Set(RaidLocation) leaves _noteId unchanged; its NoteType is not UserNote, so the
                // id is not read on click.
                _noteMapPos = note.MapPos;

                SetMapPos();

                AvatarContext.Set(note);
            }
            else
                Reset();
        }

        public void SetMorgana()
        {
            NoteType.Set((int)Type.UserNote);

            Name.SetLocalizedValue("common-morgana");
            MapPosX.Set("??");
            MapPosY.Set("??");

            AvatarContext.SetMorgana();
        }

        private void SetMapPos(bool additionalCondition = true)
        {
            // additionalCondition defaults to true, so only the user-note overload can hide its
            // coordinates.
            var hasMap = (_noteMapPos != null) && additionalCondition;

            MapPosX.Set(hasMap ? _noteMapPos.X.ToString() : "?");
            MapPosY.Set(hasMap ? _noteMapPos.Y.ToString() : "?");
        }

        private void Reset()
        {
            // -1 matches no Type value, so a click takes the plain-position branch.
            NoteType.Set(-1);
            Name.Set("???");
            MapPosX.Set("?");
            MapPosY.Set("?");

            AvatarContext.SetMorgana();
        }

        public void OnLocationClick()
        {
            if (_noteMapPos != null)
            {
                if (NoteType.Value == (int)Type.UserNote)
                {
                    // If no note comes back for the id, the map opens at the stored position
                    // instead.
                    var userNote = AppModel.UserNotes[_noteId];
                    if (userNote != null)
                        AppViewModel<MainSceneManager>.Impl.OpenMap(userNote);
                    else
                        AppViewModel<MainSceneManager>.Impl.OpenMap(_noteMapPos, 0);
                }
                else
                    AppViewModel<MainSceneManager>.Impl.OpenMap(_noteMapPos, 0);

                // The open form is closed after the map is opened.
                AppViewModel.Forms.Close();
            }
        }
    }
}
