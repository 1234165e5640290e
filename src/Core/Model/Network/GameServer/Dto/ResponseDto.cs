/*
 * Common fields of every game-server reply: refresh timeouts in milliseconds, server time, user
 * revision and normalization time, quests, messages and per-group counts, alliance tactics data,
 * user game data and the refresh results. ResponseDto<T> carries the command result under "o".
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Users.Notes;
using Json;

namespace Assets.Core.Model.Network.GameServer.Dto
{
	public class ResponseDto
	{
		[JsonAttribute("e")]
		public long RefreshTimeoutMs;
		
		[JsonAttribute("f")]
		public long RefreshUserNoteTimeoutMs;
		
		[JsonAttribute("t")]
		public DateTime ServerTime = DateTime.MinValue;
		
		[JsonAttribute("r")]
		public RefreshResultsDto RefreshResults;
		
		[JsonAttribute("q")]
		public List<Quest> Quests;
		
		[JsonAttribute("m")]
		public List<Message> Messages;
		
		[JsonAttribute("an")]
		public AllianceTacticsNormalizableData AllianceTacticsNormalizableData;
		
		[JsonAttribute("v")]
		public long UserRevision;
		
		[JsonAttribute("j")]
		public long? LastJournalClientId;
		
		[JsonAttribute("n")]
		public DateTime? UserNormalizationTime;
		
		[JsonAttribute("s")]
		public List<GroupCounter> MessagesCountByGroup;
		
		[JsonAttribute("g")]
		public UserGameData UserGameData;

		/// <summary>
		/// Answers RequestDto.RefreshRequests; user notes share the "n" key with the flag that asks
		/// for them.
		/// </summary>
		public class RefreshResultsDto
		{
			[JsonAttribute("n")]
			public List<UserNote> UserNotes;
		}
	}
	
	public class ResponseDto<T> : ResponseDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
