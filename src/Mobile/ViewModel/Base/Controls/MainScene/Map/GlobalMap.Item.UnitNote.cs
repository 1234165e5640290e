/*
 * Shows a moving unit from a unit note on the global map, using the shared unit display in the
 * base class. Set stores the note, takes the owner, unit id and key from it and marks the context
 * for refresh, but ignores the same instance. Refresh builds the static state (target, from, to
 * and unit type) once per new note. Direction, progress, avatar, text and action type are updated
 * on every refresh. Setting from a full Unit is not supported.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Units.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
    public class GlobalMapUnitNoteContext : BaseGlobalMapUnitContext
	{
		private UnitNote _note;

		public GlobalMapUnitNoteContext()
        {
            NoteChanged = true;
        }


        /// <summary>
        /// This class keeps its own change flag because it does not derive from the generic item
        /// context. The flag starts true so that the first refresh builds the static state.
        /// </summary>
        private bool NoteChanged { get; set; }

		public override void Set(UnitNote value)
		{
			// Only reference identity is checked, so a distinct instance with equal content still
			// resets the state.
			if (this._note == value)
			{
				return;
			}

		    NoteChanged = true;
			OwnerUserId = value.OwnerUserId;
		    UnitId = value.UnitId;
            _note = value;
			Key = new MapId(value.Id);
			MarkAsDirtyAndResubscribe();
		}

		public override void Set(Unit value)
		{
			throw new NotSupportedException();
		}
        

        protected override void OnRefresh(UserReadGuard user)
        {
			// The target's user note is looked up again on every refresh.
			OtherUserNote = AppModel.UserNotes[_note.TargetUserId];
			if (NoteChanged)
            {
                SetTargetTypeId(MapObjectTypeId.UserOrLocation);
                SetStaticState(user, _note);
                // Cleared after the static state is built, so later refreshes update only the
                // moving parts.
                NoteChanged = false;
            }
            SetDynamicState(IsForwardDirection(_note), false);
			SetProgressStartData(_note);
			SetAvatar(_note.OwnerUserId);
			SetText(_note.Kind == UnitKind.Caravan, _note.TargetUserId == user.Id, false);
			// Setting the action type needs the unit type from the static state, so it is skipped
			// until that state exists.
			if(CurrentStaticState.Value != null)
				SetActionType(false, CurrentStaticState.Value.UnitType);
		}

		protected override TimeSpan GetProgressLeftTime(UserReadGuard user)
		{
			// The result becomes negative once the arrival time has passed.
			return _note.Arrival - AppModel.ServerTime.UtcNow;
		}

		private void SetStaticState(UserReadGuard user, UnitNote unitNote)
		{
			var state = new UnitStaticState
			{
				IsShowLine = false
            };

		    SetTargetTypeData(user, state);
			SetFrom(state);
			SetTo(state);
			SetUnitType(unitNote, state);

			CurrentStaticState.Set(state);
		}

	    private void SetUnitType(UnitNote unit, UnitStaticState staticState)
		{
		    switch (unit.Kind)
		    {
                case UnitKind.Troops_Attack:
					staticState.UnitType = UnitType.Robbery;
					break;
                case UnitKind.Troops_Reinforcement:
					staticState.UnitType = UnitType.Reinforcement;
					break;
                case UnitKind.Caravan:
					staticState.UnitType = UnitType.Caravan;
					break;
                default:
                    // Unit kinds other than attack, reinforcement and caravan throw here, so this
                    // context cannot show them.
                    throw new ArgumentOutOfRangeException();
            }
        }


		private void SetProgressStartData(UnitNote unitNote)
		{
			double fullSeconds = (unitNote.Arrival - unitNote.Departure).TotalSeconds;
			double leftSeconds = (unitNote.Arrival - AppModel.ServerTime.UtcNow).TotalSeconds;
			// Progress is elapsed time over total time. With departure at 0, arrival at 100 s and
			// now at 40 s, 60 s are left and progress is 1 - 60/100 = 0.4.
			SetProgressStartData((float)leftSeconds, 1f - (float)(leftSeconds/fullSeconds)); 
		}

		private void SetTargetTypeData(UserReadGuard user, UnitStaticState staticState)
		{
			// Units aimed at the current user are marked You, and all others OtherUser.
			staticState.TargetType = _note.TargetUserId != user.Id ? MapTargetType.OtherUser : MapTargetType.You;
		}

		private void SetFrom(UnitStaticState staticState)
		{
		    staticState.FromMapPos = new MapPosStruct(_note.From);
		}

        private void SetTo(UnitStaticState staticState)
        {
            staticState.ToMapPos = new MapPosStruct(_note.To);
        }

        /// <summary>
        /// A unit counts as moving forward unless its destination equals its owner's map position,
        /// which means it is heading home. Without a unit note or an owner note it is taken as
        /// forward.
        /// </summary>
        private static bool IsForwardDirection(UnitNote unitNote)
        {
            if (unitNote == null)
            {
                return true;
            }

            var note = AppModel.UserNotes[unitNote.OwnerUserId];
            if (note == null)
            {
                return true;
            }

            return !unitNote.To.Equals(note.MapPos);
        }
    }
}
