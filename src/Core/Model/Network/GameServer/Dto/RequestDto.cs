/*
 * Common fields sent with each game-server request under short JSON names: what the client already
 * knows (user revision, server time, quest ids, last message id), pending message and settings
 * changes, session timing, clicked buildings and a force-refresh flag. RequestDto<T> adds the
 * command payload under "o".
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;

namespace Assets.Core.Model.Network.GameServer.Dto
{
	public class RequestDto
	{
		[JsonAttribute("r")]
		public long KnownUserRevision;

		[JsonAttribute("t")]
		public DateTime KnownServerTime;

		[JsonAttribute("q")]
		public List<int> KnownQuestIds;

		[JsonAttribute("km")]
		public long? LastKnownMessageId;
		
		[JsonAttribute("n")]
		public RefreshRequestsDto RefreshRequests;
		
		[JsonAttribute("z")]
		public IEnumerable<long> MessagesRemoveIds;
		
		[JsonAttribute("m")]
		public IEnumerable<long> MessagesMarkAsReadIds;
		
		[JsonAttribute("y")]
		public IEnumerable<int> GlobalMessagesMarkAsReadIds;
		
		[JsonAttribute("k")]
		public FavoriteUser[] FavoriteUsers;
		
		[JsonAttribute("s")]
		public UserGameSettings UpdatedSettings;
		
		[JsonAttribute("w")]
		public UserChatSettings UpdatedChatSettings;
		
		[JsonAttribute("u")]
		public DateTime? CurrentUserSessionStartTime;
		
		[JsonAttribute("g")]
		public long? CurrentUserSessionInGameTimeMs;
		
		[JsonAttribute("e")]
		public List<ClickedBuildingInfo> ClickedResourceBuildingIds;
		
		[JsonAttribute("hm")]
		public int? DragonHitsMade;
		
		[JsonAttribute("j")]
		public bool IsForceRefresh;
		
		[JsonAttribute("an")]
		public DateTime? KnownAllianceEffectsUpdateTime;

		/// <summary>
		/// Its "n" flag pairs with RefreshResultsDto.UserNotes, which sits under the same key in
		/// ResponseDto.
		/// </summary>
		public class RefreshRequestsDto
		{
			[JsonAttribute("n")]
			public bool RefreshKnownUserNotes;
		}
	}
	
	public class RequestDto<T> : RequestDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
