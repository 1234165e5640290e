/*
 * A compact snapshot of another user's public game state, kept as short-keyed JSON fields and
 * placed on the map through its id. It is built from a full User, or refreshed from UserGameData,
 * which copies the basic fields and passes effects on to the merging methods. Effects are stored
 * as LightEffectItem copies, and HasEffect checks them against a given time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;

namespace Assets.Core.Model.Gameplay.Users.Notes
{
	public class UserNote : IMapObject, INote<long>
	{
		/// <summary>
		/// Built on the first GetMapId call and reused after that.
		/// </summary>
		private MapId _mapId;

		[Json("i")] public long Id { get; set; }
		[Json("g")] public int SegmentId;
		[Json("v")] public long Revision;
		[Json("s")] public string SocialId;
		[Json("p")] public string PhotoUrl;
		[Json("r")] public DateTime RegistrationTime;
		[Json("l")] public int Level;

		[Json("a")] public string SectorName;
		[Json("u")] public string SectorAvatar;
		[Json("si")] public int SectorSkinId = -1;
		[Json("m")] public MapPos MapPos;
		[Json("ms")] public MapStateId MapStateId;
		[Json("mp")] public MapV2StateId MapV2StateId;
		[Json("rt")] public int? CharacterTypeId;
		[Json("x")] public long? AllianceId;
		[Json("y")] public AllianceMemberRankId? AllianceRankId;
		[Json("av")] public int? ActiveVipLevel;
		[Json("k")] public DateTime? LastSectorRobberyDate;
		[Json("el")] public List<LightEffectItem> EffectItems;
		/// <summary>
		/// The user's external slots; UserNoteManager gives each the user's id.
		/// </summary>
		[Json("es")] public List<ExternalSlotNote> ExternalSlots;

		public enum UserNoteStatus
		{
			ThisUser,
			DemoUser,
			Ally,
			Helper,
			Enemy,
			Foe,
			Friend,
			NewUser,
			UnknownUser
		}

		/// <summary>
		/// The user's SocialData and GameData are dereferenced here, so both must be non-null.
		/// </summary>
		public UserNote([NotNull] User user, int segmentId)
		{
			Id = user.Id;
			SegmentId = segmentId;
			SocialId = user.SocialData.SocialId;
			Update(user.GameData);
		}
		
		public MapId GetMapId()
		{
			// Returns the cached MapId once one exists, so it reflects the Id that was set at the
			// first call.
			return _mapId ?? (_mapId = new MapId(Id));
		}

		/// <summary>
		/// A null or empty list leaves EffectItems unchanged. Otherwise the whole list is replaced
		/// with light copies of only the effects whose state is Active, so a list with no active
		/// effects leaves EffectItems empty rather than null.
		/// </summary>
		public void UpdateEffects(List<EffectItem> effects)
		{
			if (effects.IsNullOrEmpty())
			{
				return;
			}

			EffectItems = new List<LightEffectItem>();
			foreach (var effect in effects)
			{
				if (effect.ActiveState != null && effect.ActiveState.StateOrderId == StateEffectOrderId.Active)
				{
					EffectItems.Add(new LightEffectItem
					                {
					                        Until = effect.ActiveState.Until,
					                        OwnerUserId = effect.OwnerUserId,
					                        Power = effect.ActiveState.Power,
					                        TypeId = effect.TypeId
					                });
				}
			}
		}

		/// <summary>
		/// Merges by TypeId rather than replacing. An existing entry with the same type is
		/// overwritten in place, and a new type is added as the given object itself. Only the first
		/// entry of a type is updated.
		/// </summary>
		public void UpdateEffects(List<LightEffectItem> effects)
		{
			if (effects.IsNullOrEmpty())
			{
				return;
			}

			if (EffectItems == null)
			{
				EffectItems = new List<LightEffectItem>();
			}

			for (var i = 0; i < effects.Count; i++)
			{
				var effect = effects[i];
				var foundEffect = EffectItems.FirstOrDefault(e => e.TypeId == effect.TypeId);
				if (foundEffect == null)
				{
					EffectItems.Add(effect);
				}
				else
				{
					foundEffect.TypeId = effect.TypeId;
					foundEffect.OwnerUserId = effect.OwnerUserId;
					foundEffect.Power = effect.Power;
					foundEffect.Until = effect.Until;
				}
			}
		}

		/// <summary>
		/// Sector, CommonData, Account, AllianceData and WorldData are dereferenced without checks
		/// and must be present.
		/// </summary>
		public void Update(UserGameData gameData)
		{
			Revision = gameData.Revision;
			RegistrationTime = gameData.CommonData.RegistrationTime;
			Level = gameData.Account.Level;
			SectorName = gameData.Sector.Name;
			SectorAvatar = gameData.Sector.Avatar;
			MapPos = gameData.MapPos;
			MapStateId = gameData.MapStateId;
			AllianceId = gameData.AllianceData.AllianceId;
			AllianceRankId = gameData.AllianceData.RankId;
			LastSectorRobberyDate = gameData.WorldData.LastSectorRobberyDate;
			// The VIP level is set only when an active VIP state exists; otherwise the previous
			// value stays as it was.
			if (gameData.VipData != null && gameData.VipData.ActiveState != null)
			{
				ActiveVipLevel = gameData.VipData.VipLevel;
			}

			if (gameData.CharacterData != null)
			{
				CharacterTypeId = gameData.CharacterData.TypeId;
			}

			if (gameData.EffectData != null)
			{
				UpdateEffects(gameData.EffectData.EffectItems);
			}
		}

		/// <summary>
		/// The end time is inclusive: an effect with Until 12:00 still counts at 12:00. With no
		/// effects the result is false.
		/// </summary>
		public bool HasEffect(EffectTypeId effectType, DateTime time)
		{
			return !EffectItems.IsNullOrEmpty() && EffectItems.Any(x => x.TypeId == effectType && x.Until >= time);
		}
	}
}
