/*
 * Holds the notes of known users, keyed by user id through NoteManager, and adds lookups by social
 * id, map rectangle and external slot map id. It also offers field-level updates, each of which
 * goes through the base Update(id, action). The PostUpdate hooks fill in the owner ids of slot
 * notes, queue unit state changes, and grow _maxRect, which bounds the positions of all non-demo
 * users. PostClear resets that rectangle. Reads of Notes take a lock on the dictionary, and
 * _maxRect has its own lock. GetUserNoteStatus ranks a note against the current user by a fixed
 * priority.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Users.Notes
{
	public class UserNoteManager : NoteManager<long, UserNote>, IMapObjectRepository<ExternalSlotNote>
	{
		/// <summary>
		/// Starts inverted so that the first position sets all four edges; for example, a first
		/// position of (3,7) gives X1=X2=3 and Y1=Y2=7.
		/// </summary>
		private readonly MapRect _maxRect = new MapRect(int.MaxValue, int.MaxValue, int.MinValue, int.MinValue);

		public UserNote GetBySocialId(string socialId)
		{
			if (string.IsNullOrEmpty(socialId))
			{
				return null;
			}

			lock (Notes)
			{
				// A linear scan that returns the first match; notes with a null SocialId never
				// match.
				return Notes.Values.FirstOrDefault(note => socialId.Equals(note.SocialId));
			}
		}
		
		public void Update(long id, List<EffectItem> effectItems)
		{
			if (effectItems == null || effectItems.Count == 0)
			{
				return;
			}

			Update(id, note =>
			{
				note.UpdateEffects(effectItems);
			});
		}

		public void Update(long id, List<LightEffectItem> effectItems)
		{
			if (effectItems.IsNullOrEmpty())
			{
				return;
			}

			Update(id, note =>
			{
				note.UpdateEffects(effectItems);
			});
		}

		public void Update(long id, int characterTypeId, string sectorAvatar)
		{
			Update(id, note =>
			{
				note.CharacterTypeId = characterTypeId;
				note.SectorAvatar = sectorAvatar;
			});
		}

		public void Update(long id, string sectorName, string sectorAvatar)
		{
			Update(id, note =>
			{
				note.SectorName = sectorName;
				note.SectorAvatar = sectorAvatar;
			});
		}

		public void Update(UserReadGuard user, UserGameData gameData)
		{
			Update(user.Id, note =>
			{
				note.Update(gameData);
			});

			// The user's info-changed event is queued after the note update has been requested.
			user.Sector.OnUserInfoChanged.Enqueue();
		}

		/// <summary>
		/// The external slot note that a map id of an owner and a slot names, among the owner's
		/// notes.
		/// </summary>
		ExternalSlotNote IMapObjectRepository<ExternalSlotNote>.this[MapId mapId]
		{
			get
			{
				var note = this[mapId.EntityId];
				return note == null || note.ExternalSlots == null
					? null
					: note.ExternalSlots.FirstOrDefault(n => n.SlotId == mapId.SlotId);
			}
		}

		protected override void PostUpdate(List<UserNote> notes)
		{
			base.PostUpdate(notes);

			// Slot notes come without their owner's id, which their map ids need.
			foreach (var note in notes)
			{
				if (note.ExternalSlots != null)
					note.ExternalSlots.ForEach(slot => slot.UserId = note.Id);
			}

			// When the app is inactive, this return also skips the unit notifications and the
			// _maxRect growth below.
			if (!AppModel.IsActive)
			{
				return;
			}

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				foreach (var unit in user.Units.Get())
				{
					// A unit is queued once if either its owner or its target is among the updated
					// notes.
					if (notes.Exists(n => n.Id == unit.OwnerUserId || n.Id == unit.TargetUserId))
					{
						user.Units.OnUnitStateChanged.Enqueue(unit);
					}
				}
			}

			foreach (var note in notes)
			{
				if (!IsDemoUser(note))
				{
					ExtendMaxRectIfNeeded(note.MapPos);
				}
			}
		}

		/// <summary>
		/// The single-note path only grows _maxRect; unit notifications happen only in the list
		/// overload.
		/// </summary>
		protected override void PostUpdate(long id)
		{
			var note = this[id];
			if (note == null)
			{
				return;
			}

			if (!IsDemoUser(note))
			{
				ExtendMaxRectIfNeeded(note.MapPos);
			}
		}

		private void ExtendMaxRectIfNeeded(MapPos pos)
		{
			if (pos == null)
			{
				return;
			}

			lock (_maxRect)
			{
				if (pos.X < _maxRect.X1)
				{
					_maxRect.X1 = pos.X;
				}

				if (pos.X > _maxRect.X2)
				{
					_maxRect.X2 = pos.X;
				}

				if (pos.Y < _maxRect.Y1)
				{
					_maxRect.Y1 = pos.Y;
				}

				if (pos.Y > _maxRect.Y2)
				{
					_maxRect.Y2 = pos.Y;
				}
			}
		}

		public void UpdateLevel(long id, int level)
		{
			Update(id, note =>
			{
				note.Level = level;
			});
		}

		public void UpdateRobberyDate(long id, DateTime time)
		{
			Update(id, note =>
			{
				note.LastSectorRobberyDate = time;
			});
		}

		/// <summary>
		/// Moves the note to newMapPos and gives oldMapPos to the first other note already at
		/// newMapPos, which swaps the two. For example, A at (1,1) moving to (2,2) where B stands
		/// leaves B at (1,1). Only one displaced note is moved.
		/// </summary>
		public void SwapMapPos(long id, MapPos oldMapPos, MapPos newMapPos)
		{
			lock (Notes)
			{
				if (!Notes.TryGetValue(id, out var userNote))
				{
					return;
				}

				userNote.MapPos = newMapPos;
				foreach (var note in Notes.Values)
				{
					if (note.Id != id && note.MapPos != null && note.MapPos.Equals(newMapPos))
					{
						note.MapPos = oldMapPos;
						break;
					}
				}
			}
		}

		/// <summary>
		/// A user counts as a novice only when the feature is on, the account is at most
		/// NoviceUserDays old, the level is at most NoviceUserLevel, and neither full nor
		/// intelligence protection is active. For example, with 7 days and level 10, a user
		/// registered 3 days ago at level 5 who has no protection effect is a novice.
		/// </summary>
		public bool IsUserUnderNoviceProtection(UserNote userNote)
		{
			if (userNote == null)
			{
				return false;
			}

			var time = AppModel.ServerTime.UtcNow;
			var hasProtection = userNote.HasEffect(EffectTypeId.UserFullProtection, time) ||
			                    userNote.HasEffect(EffectTypeId.UserProtectionIntelligence, time);
			return AppModel.Settings.Features.Unit.NoviceProtectionEnabled &&
			       (AppModel.ServerTime.UtcNow - userNote.RegistrationTime).TotalDays <= StaticData.Current.NoviceUserDays &&
			       userNote.Level <= StaticData.Current.NoviceUserLevel && !hasProtection;
		}

		private bool IsDemoUser(UserNote note)
		{
			// Id 0 marks a demo user, whose position never extends _maxRect.
			return note.Id == 0L;
		}

		/// <summary>
		/// Bounds are inclusive on all four sides. With MapV2 on, notes in the Inactive state are
		/// left out.
		/// </summary>
		public List<UserNote> GetByMapRect(MapRect rect)
		{
			var notes = new List<UserNote>();
			lock (Notes)
			{
				foreach (var note in Notes.Values)
				{
					if (AppModel.Settings.Features.MapV2Enabled && note.MapV2StateId == MapV2StateId.Inactive)
					{
						continue;
					}

					var pos = note.MapPos;
					if (pos != null && rect.X1 <= pos.X && pos.X <= rect.X2 && rect.Y1 <= pos.Y && pos.Y <= rect.Y2)
					{
						notes.Add(note);
					}
				}
			}

			return notes;
		}

		/// <summary>
		/// Priority order: ThisUser, DemoUser, Ally, Enemy, NewUser, Helper, Friend, then
		/// UnknownUser, so a user who is both an ally and an enemy is reported as Ally. Foe is
		/// never returned here.
		/// </summary>
		public UserNote.UserNoteStatus GetUserNoteStatus(UserNote note)
		{
			var isThisNote = note.Id == AppModel.UserId;
			var isDemoUser = note.Id == 0L;
			var isNewUser = false;
			var isAllier = false;
			var isEnemy = false;
			var isFriend = false;
			var isMate = false;
			if (!isThisNote && !isDemoUser)
			{
				using (var user = AppModel.ReadUserOrUseCurrent())
				{
					isNewUser = AppModel.UserNotes.IsUserUnderNoviceProtection(note);
					isMate = user.KnownUsers.IsMate(note.Id);
					isEnemy = user.KnownUsers.IsEnemy(note.Id);
					isFriend = user.KnownUsers.IsFriend(note.Id);
					// Ally needs both an alliance id and HasAlliance; a note with a null
					// AllianceId never matches.
					if (user.Alliance.UserAllianceId.HasValue && user.Alliance.HasAlliance)
					{
						var userAllianceId = user.Alliance.UserAllianceId;
						isAllier = userAllianceId == note.AllianceId;
					}
				}
			}

			var status = UserNote.UserNoteStatus.UnknownUser;
			if (isThisNote)
			{
				status = UserNote.UserNoteStatus.ThisUser;
			}
			else if (isDemoUser)
			{
				status = UserNote.UserNoteStatus.DemoUser;
			}
			else if (isAllier)
			{
				status = UserNote.UserNoteStatus.Ally;
			}
			else if (isEnemy)
			{
				status = UserNote.UserNoteStatus.Enemy;
			}
			else if (isNewUser)
			{
				status = UserNote.UserNoteStatus.NewUser;
			}
			else if (isMate)
			{
				status = UserNote.UserNoteStatus.Helper;
			}
			else if (isFriend)
			{
				status = UserNote.UserNoteStatus.Friend;
			}

			return status;
		}

		/// <summary>
		/// Appends to result without clearing it first, and unlike GetByMapRect it does not filter
		/// out MapV2-inactive notes.
		/// </summary>
		public void ValidateOnUsers(MapRectStruct rect, List<MapPosStruct> result)
		{
			lock (Notes)
			{
				foreach (var note in Notes.Values)
				{
					var pos = note.MapPos;
					if (pos != null && rect.Contains(pos))
					{
						result.Add(new MapPosStruct(pos));
					}
				}
			}
		}

		protected override void PostClear()
		{
			lock (_maxRect)
			{
				_maxRect.X1 = int.MaxValue;
				_maxRect.Y1 = int.MaxValue;
				_maxRect.X2 = int.MinValue;
				_maxRect.Y2 = int.MinValue;
			}
		}
	}
}
