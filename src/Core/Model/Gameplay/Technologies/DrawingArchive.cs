/*
 * Holds a player's drawing data in serialized form: the drawings as scene objects plus click
 * bookkeeping between users. Update merges in a newer copy, matching drawings by TypeId and
 * reporting additions and removals through the user's drawing events. It then takes every other
 * field from the newer copy as is. CalcHash folds all fields into one number.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Technologies
{
	public class DrawingArchive : IUpdatable<DrawingArchive> 
	{
		[Json.JsonAttribute("c")]
		public List<Int64> ClicksForUserIds;

		[Json.JsonAttribute("o")]
		public List<Int64> ClicksFromUserIds;

		/// <summary>
		/// Starts empty, while the other lists start null until they are deserialized or updated.
		/// </summary>
		[Json.JsonAttribute("d")]
		public List<SceneObject> Drawings = new List<SceneObject>();

		[Json.JsonAttribute("y")]
		public DateTime? LastClickDateByOtherUser;

		[Json.JsonAttribute("x")]
		public int CurrentClicksCount;

		[Json.JsonAttribute("a")]
		public List<DrawingPart> AddedDrawingPartsForClicks;

		#region IUpdatable<DrawingArchive>

		public DrawingArchive()
		{
		}

		public void Update(UserEditGuard user, DrawingArchive other)
		{
			// Drawings are matched by TypeId, and the callbacks queue OnAdded or OnRemoved on the
			// user's drawing wrapper for entries that appear or disappear.
			UpdatableUtils.UpdateAll(user, ref Drawings, other.Drawings, (t, o) => t.TypeId == o.TypeId,
				(u, o) => u.Drawings.OnAdded.Enqueue(o),
				(u, o) => u.Drawings.OnRemoved.Enqueue(o));

			// These lists are assigned by reference, so this archive and other share the same list
			// instances afterwards.
			ClicksForUserIds=other.ClicksForUserIds;
			ClicksFromUserIds=other.ClicksFromUserIds;
			LastClickDateByOtherUser=other.LastClickDateByOtherUser;
			CurrentClicksCount = other.CurrentClicksCount;
			AddedDrawingPartsForClicks = other.AddedDrawingPartsForClicks;
		}

		public int CalcHash()
		{
			var hashCode = CurrentClicksCount;
            // Each step multiplies by 397 and XORs in the next field, and a null date or null list
            // contributes 0.
            hashCode=(hashCode*397)^LastClickDateByOtherUser.GetHashCode();
			hashCode = (hashCode*397)^(Drawings == null ? 0 : Drawings.CalcHash(o => o.CalcHash()));
			hashCode = (hashCode * 397) ^ (ClicksForUserIds == null ? 0 : ClicksForUserIds.CalcHash());
			hashCode = (hashCode * 397) ^ (ClicksFromUserIds == null ? 0 : ClicksFromUserIds.CalcHash());
			hashCode = (hashCode * 397) ^ (AddedDrawingPartsForClicks == null ? 0 : AddedDrawingPartsForClicks.CalcHash());
			return hashCode;
		}

		#endregion
	}

}
