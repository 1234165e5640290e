/*
 * Gives read access to alliance chat rooms from two places. The first is the alliance game data,
 * attached by Initialize and dropped by Clear. The second is the user's own alliance data,
 * captured once in the constructor and kept across Clear. Both room getters return null rather
 * than an empty dictionary when their data is missing. OnRoomsChanged is the event that the
 * writable subclass queues after each edit.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Alliances
{
	public abstract class AllianceChatWrapperReadOnly : BaseAllianceWrapper
	{
		#region Fields

		protected AllianceGameData AllianceGameData;
		protected UserGameData UserGameData;

		#endregion Fields


		#region Events
		
		public UserEvent OnRoomsChanged = new UserEvent("AllianceChatWrapper.OnRoomsChanged");

		#endregion Events


		#region C-tor

		protected AllianceChatWrapperReadOnly(User user)
		{
			this.UserGameData = user.GameData.MustBeUpdatable();
		}	

		protected override void Initialize(Alliance alliance)
		{
			base.Initialize(alliance);
			this.AllianceGameData = alliance.GameData.MustBeUpdatable();
		}

		protected override void Clear()
		{
			base.Clear();

			this.AllianceGameData = null;
		}

		#endregion C-tor

		#region Public Properties
		
		public bool HasData
		{
			get { return this.AllianceGameData != null && this.AllianceGameData.ChatData != null; }
		}

		private bool HasUserData
		{
			get { return this.UserGameData != null && this.UserGameData.AllianceData != null; }
		}
		

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Returns the live dictionary, so edits through it change the alliance data itself.
		/// </summary>
		public Dictionary<int, AllianceChatRoomData> Rooms
		{
			get { return this.HasData ? this.AllianceGameData.ChatData.Rooms : null; }
		}

		public Dictionary<int, AllianceChatRoomData> RoomsFromUser
		{
			get { return this.HasUserData ? this.UserGameData.AllianceData.AllianceChatRooms : null; }
		}

		#endregion Public Methods
		
	}
}
