/*
 * Builds the note popup from the user's known users and writes the result back. Set reads any
 * existing note under a read guard, then picks its type through OnSelectType, which accepts only
 * ids in FavoriteUserTypeIdTitles and keeps TypeId and TypeTitle in step. OnSave and OnRemove both
 * go through Mark, which edits the user under a write guard and closes the popup. The State's
 * callbacks run only after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Note on another player: its type and comment. Saving or removing marks the player in the
    /// user's known users; the change goes to the server with the next request.
    /// </summary>
    public class ContactsNoteContext : PopupContext<ContactsNoteContext.State>
    {
        /// <summary>
        /// UserNote is required; either callback may be null and is then skipped.
        /// </summary>
        public class State
        {
            public UserNoteContext UserNote;
            public Action<FavoriteUserTypeId> OnNoteSaved;
            public Action OnNoteRemoved;
        }

        public readonly StringProperty UserName = new StringProperty();
        public readonly StringProperty Comment = new StringProperty();
        public readonly IntProperty TypeId = new IntProperty();
        public readonly StringProperty TypeTitle = new StringProperty();
        public readonly BoolProperty HasNote = new BoolProperty();

        /// <summary>
        /// Note type ids with the localization keys of their titles; only these types can be
        /// picked.
        /// </summary>
        public virtual Dictionary<int, string> FavoriteUserTypeIdTitles
        {
            // A new dictionary is built on each read. A subclass that overrides it changes which
            // types can be picked, loaded from a note and chosen by default.
            get
            {
                return new Dictionary<int, string>
                {
                    { (int) FavoriteUserTypeId.Robbery, "popups-contactsNote-noteTypeRobbery" },
                    { (int) FavoriteUserTypeId.Intelligence, "popups-contactsNote-noteTypeIntelligence" },
                    { (int) FavoriteUserTypeId.Revenge, "popups-contactsNote-noteTypeRevenge" },
                    { (int) FavoriteUserTypeId.Cooperation, "popups-contactsNote-noteTypeCooperation" },
                    { (int) FavoriteUserTypeId.Info, "popups-contactsNote-noteTypeInfo" }
                };
            }
        }

        /// <summary>
        /// Set and Mark read CurrentState.UserNote without a null check.
        /// </summary>
        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            UserName.Set(CurrentState.UserNote.SectorName.Value);

            FavoriteUser note;
            // The guard is disposed before any property is set; only the note is kept.
            using (var user = AppModel.ReadUser())
            {
                note = user.KnownUsers.GetFavoriteUser(CurrentState.UserNote.UserId);
            }

            // An existing note opens as saved; a new one starts with an empty comment and the
            // default type.
            HasNote.Set(note != null);
            Comment.Set(note != null ? note.Comment : string.Empty);
            // A stored type with no entry in FavoriteUserTypeIdTitles is shown as the default type
            // instead.
            if (note != null && FavoriteUserTypeIdTitles.ContainsKey((int) note.TypeId))
                OnSelectType(note.TypeId);
            else
                SelectDefaultType();
        }

        protected virtual void SelectDefaultType()
        {
            // Takes the first key the dictionary enumerates; if the dictionary were empty, First
            // would throw.
            OnSelectType((FavoriteUserTypeId) FavoriteUserTypeIdTitles.Keys.First());
        }

        public void OnSelectType(FavoriteUserTypeId typeId)
        {
            string key;
            // An id without a title is ignored, and TypeId and TypeTitle keep their previous
            // values.
            if (!FavoriteUserTypeIdTitles.TryGetValue((int) typeId, out key))
                return;

            TypeId.Set((int) typeId);
            TypeTitle.Set(Localizer.Instance.Localize(key));
        }

        public void OnSave()
        {
            // TypeId holds the last id that OnSelectType accepted.
            var typeId = (FavoriteUserTypeId) TypeId.Value;
            Mark(typeId, Comment.Value);

            if (CurrentState.OnNoteSaved != null)
                CurrentState.OnNoteSaved(typeId);
        }

        public void OnRemove()
        {
            // Only a saved note can be removed.
            if (!HasNote)
                return;

            // Removal is written as the Removed type with no comment.
            Mark(FavoriteUserTypeId.Removed, null);

            if (CurrentState.OnNoteRemoved != null)
                CurrentState.OnNoteRemoved();
        }

        private void Mark(FavoriteUserTypeId typeId, string comment)
        {
            using (var user = AppModel.EditUser())
            {
                // The guard is disposed, which ends the edit, before the popup closes.
                user.KnownUsers.MarkFavoriteUser(user, CurrentState.UserNote.UserId, typeId, comment);
            }

            ClosePopup();
        }
    }
}
