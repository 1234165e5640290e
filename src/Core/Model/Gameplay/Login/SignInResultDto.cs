/*
 * Sign-in response shapes. SignInResultDto2 pairs the session result with static data.
 * SignInResultDto carries server addresses, the session id and locale, server time, refresh
 * settings, chat room limits and user-status flags. It also holds the user with friends and notes,
 * quests, discounts, products, A/B groups, dynamic mine settings, and alliance and trigger data.
 * Nullable flags and ids can be absent, which is distinct from false or 0.
 */
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Alliances.Cities.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Locations.DynamicMines;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Payments;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Notes;
using Json;
using System;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Login
{
	/// <summary>
	/// Outer response of "SignIn2", as used by SignInCmd; "l" holds the session result and "s"
	/// holds the static data.
	/// </summary>
	public class SignInResultDto2
    {
        [JsonAttribute("l")]
        public SignInResultDto SignInResult;
        [JsonAttribute("s")]
        public StaticData StaticData;
    }

	public class SignInResultDto
	{
		[JsonAttribute("r")]
		public string RedirectionSegmentAddress;

		/// <summary>
		/// A list of server addresses, alongside a single content address and the redirection
		/// segment address above.
		/// </summary>
		[JsonAttribute("a")]
		public List<string> ServerAddresses;
		[JsonAttribute("w")]
		public string ContentAddress;

		[JsonAttribute("k")]
		public string SessionId;
		[JsonAttribute("c")]
		public string LocaleName;
		/// <summary>
		/// Static data hash, the counterpart of the hashes the client lists in
		/// SignInDto.KnownStaticDataHashes.
		/// </summary>
		[JsonAttribute("s")]
		public string StaticDataHash;
		[JsonAttribute("i")]
		public int SegmentId;
		[JsonAttribute("t")]
		public DateTime ServerTime;
		[JsonAttribute("e")]
		public long RefreshTimeoutMs;

		/// <summary>
		/// Chat limits: users per radio room, users per regional room, and messages per room.
		/// </summary>
		[JsonAttribute("chu")]
		public int ChatUsersPerRadioRoom;
		[JsonAttribute("chr")]
		public int ChatUsersPerRegionalRoom;
		[JsonAttribute("chm")]
		public int ChatMaxMessagesPerRoom;
		[JsonAttribute("auto")]
		public bool AutoRefreshEnabled;
		[JsonAttribute("n")]
		public bool IsNewUser;
		[JsonAttribute("g")]
		public bool FirstSignInToday;
		[JsonAttribute("x")]
		public bool RegisteredToday;

		[JsonAttribute("u")]
		public User User;
		[JsonAttribute("f")]
		public List<long> UserFriendIds;
		[JsonAttribute("o")]
		public List<UserNote> UserNotes;
		[JsonAttribute("z")]
		public List<string> SignInParameters;
		[JsonAttribute("lm")]
		public List<GlobalMessage> LastGlobalMessages;

		[JsonAttribute("l")]
		public List<LocationNote> LocationNotes;
		[JsonAttribute("y")]
		public List<AllianceNote> AllianceNotes;

		[JsonAttribute("rp")]
		public Dictionary<int, double> ResurrectionPrices;
		[JsonAttribute("q")]
		public List<Quest> Quests;
		/// <summary>
		/// Active and upcoming discounts share the GlobalEvent type with the upcoming global event
		/// quests below.
		/// </summary>
		[JsonAttribute("asd")]
		public List<GlobalEvent> ActiveStaticDiscounts;
		[JsonAttribute("usd")]
		public List<GlobalEvent> UpcomingStaticDiscounts;
		[JsonAttribute("up")]
		public List<IapProduct> UnityProducts;

		[JsonAttribute("lv")]
		public int LastClientVersion;
		/// <summary>
		/// Nullable flags, null when the server leaves them out.
		/// </summary>
		[JsonAttribute("be")]
		public bool? IsPurchasedPackageForAtLeast20;
		[JsonAttribute("vl")]
		public bool? VipLevelUp;
		[JsonAttribute("va")]
		public bool? VipActivated;

		[JsonAttribute("gi")]
		public int GameId;
		[JsonAttribute("gc")]
		public string ClusterGroup;

		[JsonAttribute("j")]
		public List<int> AbTestGroupIds;

		[JsonAttribute("dmc")]
		public DynamicMinesConfiguration DynamicMinesConfiguration;
		[JsonAttribute("dmr")]
		public Resources DynamicMineResourcesCoeff;

		/// <summary>
		/// Uses the same key "ref" as ReferrerUrlParams in SignInDto, but in the response
		/// direction.
		/// </summary>
		[JsonAttribute("ref")]
		public string ReferralData;

		[JsonAttribute("ctl")]
		public List<EffectiveTechnologyLevelHistoryItem> AllianceCityEffectiveTechnologyLevelHistory;
		[JsonAttribute("trp")]
		public List<TriggerPack> TriggerPacks;
		[JsonAttribute("uge")]
		public List<GlobalEvent> UpcomingGlobalEventQuests;
        [JsonAttribute("and")]
        public AllianceTacticsNormalizableData AllianceNormalizableData;
        [JsonAttribute("lci")]
        public long? JournalLastClientRecordId;
	}
}
