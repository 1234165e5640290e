/*
 * Edits an alliance's chat rooms and per-room bans directly in the alliance game data held by the
 * read-only base. Every method first calls TryInitialize so that Rooms is non-null. It then
 * changes the room dictionary, keyed by the room id cast to int, and queues OnRoomsChanged.
 * RemoveChatBan is the exception: it returns without queuing when the room or its ban table is
 * missing.
 */
using System;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public class AllianceChatWrapper : AllianceChatWrapperReadOnly
	{
		#region C-tor

		public AllianceChatWrapper(User user) 
			: base(user)
		{
		}

		#endregion C-tor


		#region Methods

		/// <summary>
		/// A new room object is stored by reference. For an existing room, only Name and
		/// AllowedRanks are copied, so its BannedMembers survive.
		/// </summary>
		public void SetRoom(AllianceChatRoomId roomId, AllianceChatRoomData room)
		{
			this.TryInitialize();

			AllianceChatRoomData roomFromAlliance;
			if (!this.Rooms.TryGetValue((int)roomId, out roomFromAlliance))
				this.Rooms.Add((int)roomId, room);
			else
			{
				roomFromAlliance.Name = room.Name;
				roomFromAlliance.AllowedRanks = room.AllowedRanks;
			}

			this.OnRoomsChanged.Enqueue();
		}

		public void RemoveRoom(AllianceChatRoomId roomId)
		{
			this.TryInitialize();
			this.Rooms.Remove((int)roomId);
			this.OnRoomsChanged.Enqueue();
		}

		public void AddChatBan(long userId, AllianceChatRoomId roomId, TimeSpan bannedTime)
		{
			this.TryInitialize();
			AllianceChatRoomData room;
			if (!this.Rooms.TryGetValue((int)roomId, out room))
			{
				// Only the Common room is created on demand. A ban in any other missing room
				// throws ClientLogicException.
				if (roomId != AllianceChatRoomId.Common) throw new ClientLogicException("Room must be created.");
				room = new AllianceChatRoomData("Common", null);
				this.Rooms.Add((int)roomId, room);
			}

			if (room.BannedMembers == null)
				room.BannedMembers = new System.Collections.Generic.Dictionary<long, AllianceChatBannedMember>();

			AllianceChatBannedMember member;
			if (!room.BannedMembers.TryGetValue(userId, out member))
			{
				member = new AllianceChatBannedMember(userId);
				room.BannedMembers.Add(userId, member);
			}

			// Re-banning overwrites rather than extends the ban. A one-hour ban always ends one
			// hour after the current normalization time, whatever the earlier end was.
			member.BannedUntil = UserEditGuard.Current.Normalization.Time.Add(bannedTime);

			this.OnRoomsChanged.Enqueue();
		}

		public void RemoveChatBan(long userId, AllianceChatRoomId roomId)
		{
			this.TryInitialize();
			AllianceChatRoomData room;
			if (!this.Rooms.TryGetValue((int)roomId, out room))
				return;

			if (room.BannedMembers == null)
				return;

			room.BannedMembers.Remove(userId);

			this.OnRoomsChanged.Enqueue();
		}

		#region Helpers


		/// <summary>
		/// Assumes Initialize has already set AllianceGameData. Only ChatData and Rooms are created
		/// lazily here.
		/// </summary>
		private void TryInitialize()
		{
			if (this.AllianceGameData.ChatData == null)
				this.AllianceGameData.ChatData = new AllianceChatData();

			if (this.AllianceGameData.ChatData.Rooms == null)
				this.AllianceGameData.ChatData.Rooms = new System.Collections.Generic.Dictionary<int, AllianceChatRoomData>();
		}

		#endregion Helpers

		#endregion Methods
	}
}
