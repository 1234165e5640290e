/*
 * A keyed store of notes that locks on its own dictionary for every read and write, and returns
 * snapshot lists rather than the live collection. Update stores notes under their Id, raises
 * NotesChanged and then calls the PostUpdate hook for subclasses. The protected keyed Update edits
 * a JSON round-trip copy, so note objects already handed out are not changed in place. Clear
 * raises no change events and calls only PostClear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Json;

namespace Assets.Core.Model.Gameplay.Misc
{
	public abstract class NoteManager<TKey, TNote>
		where TNote : class, INote<TKey>
	{
		protected readonly Dictionary<TKey, TNote> Notes = new Dictionary<TKey, TNote>();
		public EventNoExcept NotesChanged = new EventNoExcept("Notes.NotesChanged");
		public EventNoExcept<TKey> NoteChanged = new EventNoExcept<TKey>("Notes.NoteChanged");

		public List<TNote> Get(Func<TNote, bool> whereFunc)
		{
			lock (Notes)
			{
				return Notes.Values.Where(whereFunc).ToList();
			}
		}

		public List<TNote> Get()
		{
			lock (Notes)
			{
				return Notes.Values.ToList();
			}
		}

		public bool Contains(TKey id)
		{
			lock (Notes)
			{
				return Notes.ContainsKey(id);
			}
		}

		/// <summary>
		/// Adds each stored-missing id to result and creates result only on the first miss, so it
		/// stays null when every id is known. Each Contains call takes the lock separately.
		/// </summary>
		public void GetUnknown(ref HashSet<TKey> result, IEnumerable<TKey> ids)
		{
			if (ids.IsNullOrEmpty())
				return;

			foreach (TKey id in ids)
			{
				if (!Contains(id))
				{
					if (result == null)
						result = new HashSet<TKey>();

					result.Add(id);
				}
			}
		}

		public TNote this[TKey id]
		{
			get
			{
				lock (Notes)
				{
					TNote note;
					return Notes.TryGetValue(id, out note) ? note : null;
				}
			}
		}

		public int Count
		{
			// Reads the count without taking the lock.
			get { return Notes.Count; }
		}

		public void Update(TNote note)
		{
			if (note == null)
				return;

			lock (Notes)
			{
				Notes[note.Id] = note;
			}

			// Events and hooks fire after the lock is released.
			NotesChanged.Enqueue();
			PostUpdate(note.Id);
		}

		public void Update(List<TNote> notes)
		{
			if (notes.IsNullOrEmpty())
				return;

			lock (Notes)
			{
				foreach (TNote note in notes)
				{
					Notes[note.Id] = note;
				}
			}

			NotesChanged.Enqueue();
			PostUpdate(notes);
		}

		protected void Update(TKey id, Action<TNote> action)
		{
			if (action == null)
				return;

			lock (Notes)
			{
				// deep copy
				TNote note;
				if (!Notes.TryGetValue(id, out note))
					return;

				// The JSON round trip creates a new object, so anyone holding the old note keeps
				// the unchanged version.
				string json = JsonMain.ToJsonStr(note);
				TNote newNote = JsonMain.FromJsonStr<TNote>(json);

				action(newNote);
				Notes[id] = newNote;
			}

			NoteChanged.Enqueue(id);
			PostUpdate(id);
		}

		public bool Remove(TKey key)
		{
			lock (Notes)
			{
				bool removed = Notes.Remove(key);

				if (removed)
				{
					// Unlike Update, Remove raises both events while still holding the lock.
					NoteChanged.Enqueue(key);
					NotesChanged.Enqueue();
				}
				return removed;
			}
		}

		protected virtual void PostUpdate(TKey id)
		{
		}

		protected virtual void PostUpdate(List<TNote> notes)
		{
		}

		protected virtual void PostClear()
		{
		}

		public void Clear()
		{
			lock (Notes)
			{
				Notes.Clear();
			}

			PostClear();
		}
	}
}
