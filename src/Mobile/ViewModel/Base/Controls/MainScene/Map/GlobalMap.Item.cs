/*
 * Provides the base contexts for global map items. The untyped base holds the position, sets
 * Initialized on the first refresh and passes the refresh to OnRefresh. The generic base adds a
 * note of an IMapObject type, takes the map id and key from it, and tracks whether the note
 * changed since the last refresh. Its Set ignores the same instance and notes judged equal;
 * otherwise it stores the note and marks the context dirty and resubscribed. The sealed Refresh
 * clears NoteChanged only after OnRefresh has run.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Map
{
	public abstract class GlobalMapItemContext : RefreshableContext
	{
		public readonly MapPosProperty Position = new MapPosProperty();

		public GlobalMapItemContext()
		{
		}

		public abstract void OpenMenu();

		protected abstract void OnRefresh(UserReadGuard user);

		public bool Initialized { get; private set; }

		protected override void Refresh(UserReadGuard user)
		{
			Initialized = true;
			OnRefresh(user);
		}
	}

	public abstract class GlobalMapItemContext<TNote>
		: GlobalMapItemContext, IKeyAdapter, ISettableContext<TNote> where TNote
		: class, IMapObject
	{
		protected TNote Note;

		public GlobalMapItemContext()
		{
			// Starts true so that the first refresh builds everything.
			NoteChanged = true;
		}

		public bool NoteChanged { get; protected set; }

		public virtual MapId MapId
		{
			// Null until a note has been set.
			get { return Note == null ? null : Note.GetMapId(); }
		}

		public MapId Key
		{
			get { return MapId; }
		}

		public virtual void Set(TNote value)
		{
			// By default, notes with equal map ids count as the same, so a newer note with the
			// same id is dropped unless a subclass overrides CheckEquals.
			if (ReferenceEquals(Note, value) || CheckEquals(value))
			{
				return;
			}

			NoteChanged = true;
			Note = value;
			MarkAsDirtyAndResubscribe();
		}

		#region Implementation

		protected virtual bool CheckEquals(TNote value)
		{
			return MapId == value.GetMapId();
		}

		protected sealed override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			// Cleared after OnRefresh so that subclasses can read it during their refresh. Sealing
			// this method keeps subclasses from skipping the reset.
			NoteChanged = false;
		}

		#endregion
	}
}
