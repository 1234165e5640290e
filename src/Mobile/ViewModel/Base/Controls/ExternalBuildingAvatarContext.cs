/*
 * Holds a building avatar's type and level for display, plus the note on the building's owner.
 * Clicking the avatar can offer to jump to the owner's position on the map. Set must run before
 * OnAvatarClick, because the click reads the owner note that Set stored. The click stops silently
 * when the app is inactive, the note has no usable map position, or the owner is the current user.
 * An inactive owner gets an Ok-only message instead of the map prompt.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class ExternalBuildingAvatarContext : SimpleContext
    {
        /// <summary>
        /// Set writes this and Level, so anything reading them sees the values from the last Set
        /// call.
        /// </summary>
        public readonly IntProperty TypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        /// <summary>
        /// This is the note object looked up in Set by owner id. It stays null until Set has run.
        /// </summary>
        private Core.Model.Gameplay.Users.Notes.UserNote _userNote;
        

        public ExternalBuildingAvatarContext()
        {
        }

        public void Set(int typeId, int level, long ownerId)
        {
            TypeId.Set(typeId);
            Level.Set(level);

            // The note is looked up once here and not again on click.
            _userNote = AppModel.UserNotes[ownerId];
        }

        public void OnAvatarClick()
        {
            if (AppModel.IsActive == false)
                return;
            // Nothing happens without a note or map position, or when the owner's map state is
            // InactiveLocked or later in the enum (off the map).
            if(_userNote == null || _userNote.MapPos == null || _userNote.MapStateId >= Core.Model.Gameplay.Map.MapStateId.InactiveLocked)
                return;

            // Clicking an avatar on one of the user's own buildings does nothing.
            if(_userNote.Id == AppModel.UserId)
                return;

            // The owner is on the map but inactive under the V2 state, so only an informational
            // box is shown and the map is never opened.
            if (_userNote.MapV2StateId == Core.Model.Gameplay.Map.MapV2StateId.Inactive)
            {
                AppViewModel.Dialogs.OpenMessageBox(
                    Localizer.Instance.Localize("controls-avatarPrefab-userInactive"),
                    Core.ViewModel.Common.Misc.DialogResult.Ok,
                    true,
                    null,
                    null,
                    null,
                    false,
                    Assets.Core.ViewModel.Common.Navigation.ButtonColor.Red,
                    null);
                return;
            }

            // The lambda reads _userNote when the user answers, not when the box opens. A Set call
            // in between would retarget the map jump.
            AppViewModel.Dialogs.OpenMessageBox(
                Localizer.Instance.Localize("controls-externalBuildingAvatarPrefab-goToMapAlert"),
                Core.ViewModel.Common.Misc.DialogResult.Yes |
                    Core.ViewModel.Common.Misc.DialogResult.No,
                true,
                result =>
                {
                    // Any answer other than Yes, including No, leaves the map closed.
                    if(result != Core.ViewModel.Common.Misc.DialogResult.Yes)
                        return;

                    AppViewModel<MainSceneManager>.Impl.OpenMap(_userNote.MapPos, 0);
                    AppViewModel.Forms.Close();
                },
                null,
                null,
                false,
                Assets.Core.ViewModel.Common.Navigation.ButtonColor.Red,
                null);
        }
    }
}
