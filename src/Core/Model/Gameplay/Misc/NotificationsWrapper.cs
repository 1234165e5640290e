/*
 * Turns gameplay events for the signed-in user into localized UI notifications. Each public event
 * method picks a UiNotificationTypeId and a localization key, often by branching on the event's
 * category, payload or owner. It then hands them to one of the private EnqueueNotification or
 * EnqueueSideNotification overloads. Those overloads end in two methods that check CanShow against
 * the user's internal settings and format the localized text with the given arguments. One pushes
 * the result straight onto the shared Notifications queue; the other holds it in SideNotifications
 * until FlushSideNotifications moves it over. Completion events that carry a time are dropped when
 * AlreadyNotified finds them older than LastNormalizationTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Misc {
/// <summary>
/// Adds the event-to-notification mapping on top of the read-only base, which holds the queues, the
/// counter, GameData, User and LastNormalizationTime used below.
/// </summary>
public class NotificationsWrapper : NotificationsWrapperReadOnly {
	/// <summary>
	/// On construction, compares the last two sign-in times to decide whether a daily loyalty
	/// reward notification is due.
	/// </summary>
	public NotificationsWrapper(User user, UserWrapper wrapper) : base(user, wrapper) {
		var prevSignIn = user.GameData.CommonData.LastSignInTime;
		var prevSignInPrev = user.GameData.CommonData.LastSignInTimePrev;
		// With no earlier sign-in recorded, or the loyalty program switched off in settings,
		// nothing is queued.
		if (prevSignInPrev == null || !AppModel.Settings.Features.LoyaltyProgramEnabled) return;
		// Only calendar dates are compared, so sign-ins at 23:50 and 00:10 the next day count as
		// different days, while 08:00 and 22:00 on one day do not.
		if (prevSignIn.Date != prevSignInPrev.Value.Date) {
			EnqueueNotification(UiNotificationTypeId.LoyalityPrizeObtained, "ui-notification-dailyLoyaltyProgramRewardReceived");
		}
	}

	#region Notification

	/// <summary>
	/// Устанавливает время последней нормализации, если оно новее текущего.
	/// </summary>
	public void SetLastNormalizationTime(DateTime time) {
		// Only moves the mark forward: an older time passed after a newer one is ignored, so the
		// mark never goes back.
		if (time > LastNormalizationTime) LastNormalizationTime = time;
	}

	/// <summary>
	/// Проверяет, пришло ли информация о завершении действия о котором идет речь
	/// (строительства, исследования скилла и т.п.) по обязательному каналу данных.
	/// </summary>
	/// <param name="time">Время, когда действие завершилось</param>
	private bool AlreadyNotified(DateTime? time) {
		// A null time is never treated as already notified, so callers that omit the time always
		// get a notification. A time equal to the mark is not skipped either, because the
		// comparison is strict.
		return time.HasValue && time.Value < LastNormalizationTime;
	}
	
	/// <summary>
	/// Сохраняет настройки уведомлений в данных пользователя.
	/// </summary>
	public void SaveSettings(Dictionary<int, int> settings) {
		// A null dictionary leaves any stored settings untouched instead of clearing them.
		if (settings == null) return;
		// Creates the settings container on first use so the assignment below has somewhere to go.
		if (GameData.UnityNotificationData == null) GameData.UnityNotificationData = new UnityNotificationData();
		GameData.UnityNotificationData.NotificationSettings = settings;
	}

	/// <summary>
	/// Stores the per-type on/off switches that CanShow reads. Keys are UiNotificationTypeId values
	/// cast to int, plus -1 as a global switch. A null dictionary is ignored.
	/// </summary>
	public void SaveInternalSettings(Dictionary<int, bool> settings) {
		if (settings == null) return;
		if (GameData.UnityNotificationData == null) GameData.UnityNotificationData = new UnityNotificationData();
		GameData.UnityNotificationData.InternalNotificationSettings = settings;
	}
	
	#endregion

	/// <summary>
	/// Buffered as a side notification, so it only reaches the queue when FlushSideNotifications
	/// runs.
	/// </summary>
	public void TournamentBonusCoeffChanged(QuestState state) {
		EnqueueSideNotification(state, UiNotificationTypeId.TournamentBonusCoeffChanged, "ui-notification-tournament-bonusCoefficientChanged");
	}

	/// <summary>
	/// Picks the notification type and text from the quest's category. Every branch goes to the
	/// side buffer, so nothing shows until FlushSideNotifications.
	/// </summary>
	public void QuestCompleted(QuestState state) {
		var quest = User.Quests[state.QuestId];
		switch (quest.CategoryId) {
			case QuestCategoryId.GlobalMission:
				// Global mission notifications carry the user's current global mission object
				// rather than the completed quest state.
				EnqueueSideNotification(User.GlobalEvents.GlobalMission, UiNotificationTypeId.GlobalMissionCompleted, "ui-notification-globalMissionCompleted");
				break;
			case QuestCategoryId.PvP:
				EnqueueSideNotification(User.GlobalEvents.GlobalMission, UiNotificationTypeId.PvpQuestCompleted, "ui-notification-pvpMissionCompleted");
				break;
			case QuestCategoryId.Daily:
				// Daily quests are split further into alliance, personal or VIP types by
				// GetDailyQuestNotificationType.
				EnqueueSideNotification(state, GetDailyQuestNotificationType(state), "ui-notification-dailyQuestCompleted");
				break;
			case QuestCategoryId.RaidStory:
				EnqueueSideNotification(state, UiNotificationTypeId.RaidStoryCompleted, "ui-notification-raidStoryMissionCompleted");
				break;
			case QuestCategoryId.Tournament:
				EnqueueSideNotification(state, UiNotificationTypeId.TournamentCompleted, "ui-notification-tournamentCompleted");
				break;
			default:
				EnqueueSideNotification(state, UiNotificationTypeId.QuestCompleted, "ui-notification-questCompleted");
				break;
		}
	}
	
	/// <summary>
	/// Reports only expired effects of three kinds: bunker auto-move, full protection and
	/// intelligence protection. All other expirations are passed over silently.
	/// </summary>
	public void EffectsExpired(List<ItemExpirationData> expiredItemsId) {
		if (expiredItemsId == null || expiredItemsId.Count == 0) return;
		foreach (var expiredItemId in expiredItemsId) {
			// The expired type id is looked up in black market static data; ids unknown there, or
			// items without effect data, are skipped.
			var item = StaticData.Current.BlackMarketData.GetType((int)expiredItemId.TypeId);
			if (item == null) continue;
			if(item.EffectData == null) continue;
			if (item.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker ||
				item.EffectData.TypeId == EffectTypeId.UserFullProtection ||
				item.EffectData.TypeId == EffectTypeId.UserProtectionIntelligence) {
				
				// The item id becomes the notification id, and the item name fills the placeholder
				// in the localized text.
				EnqueueNotification(item.Id, UiNotificationTypeId.ExpiredEffect, "ui-notification-expiredEffect",
					item.Name);
			}
		}
	}

	/// <summary>
	/// Maps a daily quest to its notification type through the static daily quest descriptions. A
	/// missing description or an unlisted kind falls back to the personal type.
	/// </summary>
	private UiNotificationTypeId GetDailyQuestNotificationType(QuestState state) {
		// The description's QuestId is the state's PrototypeId minus 180000, so a prototype of
		// 180005 matches the description with QuestId 5. SingleOrDefault throws if two
		// descriptions share that id.
		var description = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == state.PrototypeId - 180000);
		if (description == null) return UiNotificationTypeId.PersonalDailyQuestCompleted;
		switch (description.Kind) {
			case DailyQuestKind.Alliance:
				return UiNotificationTypeId.AllianceDailyQuestCompleted;
			case DailyQuestKind.Daily:
				return UiNotificationTypeId.PersonalDailyQuestCompleted;
			case DailyQuestKind.Vip:
				return UiNotificationTypeId.VipDailyQuestCompleted;
			default:
				return UiNotificationTypeId.PersonalDailyQuestCompleted;
		}
	}

	/// <summary>
	/// Queues an award notification only for a non-null, completed quest that has some bonus to
	/// show. Unlike QuestCompleted, this one goes straight to the main queue.
	/// </summary>
	public void QuestAwardReceived(QuestState state, List<int> selectedBonuses) {
		if (state == null) return;

		var quest = User.Quests[state.QuestId];

		// Awards for quests that are not completed are ignored.
		if (! User.Quests.IsCompleted(state)) return;

		if (!ValidateQuestAward(state, quest, selectedBonuses)) return;

		// Every branch builds a quest-state notification with the chosen bonuses attached. Only
		// the type and localization key differ; the global mission and default branches share a
		// key.
		Notification awardReceivedNotification;
		string localizationKey;
		switch (quest.CategoryId) {
			case QuestCategoryId.GlobalMission:
				// These notifications are built with UserEditGuard.Current, while the generic
				// enqueue helpers use UserReadGuard.Current.
				awardReceivedNotification = new Notification<QuestState>(UserEditGuard.Current, state, UiNotificationTypeId.GlobalMissionAwardReceived) {
					SelectedBonuses = selectedBonuses
				};
				localizationKey = "ui-notification-QuestAwardReceived";
				break;
			case QuestCategoryId.Daily:
				awardReceivedNotification = new Notification<QuestState>(UserEditGuard.Current, state, UiNotificationTypeId.DailyQuestAwardReceived) {
					SelectedBonuses = selectedBonuses
				};
				localizationKey = "ui-notification-DailyQuestAwardReceived";
				break;
			case QuestCategoryId.PvP:
				awardReceivedNotification = new Notification<QuestState>(UserEditGuard.Current, state, UiNotificationTypeId.PvpQuestAwardReceived) {
					SelectedBonuses = selectedBonuses
				};
				localizationKey = "ui-notification-pvpQuestAwardReceived";
				break;
			case QuestCategoryId.Tournament:
				awardReceivedNotification = new Notification<QuestState>(UserEditGuard.Current, state, UiNotificationTypeId.TournamentAwardReceived) {
					SelectedBonuses = selectedBonuses
				};
				localizationKey = "ui-notification-tournamentAwardReceived";
				break;
			default:
				awardReceivedNotification = new Notification<QuestState>(UserEditGuard.Current, state, UiNotificationTypeId.QuestAwardReceived) {
					SelectedBonuses = selectedBonuses
				};
				localizationKey = "ui-notification-QuestAwardReceived";
				break;
		}

		// The quest name fills the placeholder in the chosen text.
		EnqueueNotification(awardReceivedNotification, localizationKey, quest.Name);
	}

	/// <summary>
	/// Returns true when at least one bonus source exists: the quest's own bonuses, the state's
	/// bonuses, a non-empty selection, or tournament rating bonuses for the completion found for
	/// this state.
	/// </summary>
	private bool ValidateQuestAward(QuestState questState, Quest quest, List<int> selectedBonuses) {
		if (questState == null) return false;

		var completionTournament = User.Quests.GetCompletionByTournament(questState);

		// The selectedBonuses?.Any() == true form turns a null list into false instead of
		// throwing.
		var questHasBonuses = quest.Bonuses != null || questState.Bonuses != null || selectedBonuses?.Any() == true;
		var tournamentHasBonuses = AppModel.Ratings.GetTournamentRatingBonuses(quest, completionTournament)?.Any() == true;

		return questHasBonuses || tournamentHasBonuses;
	}

	public void ViralityRewardReceived(AchievementTypeId type) {
		// The achievement type value itself serves as the notification id.
		EnqueueNotification((long)type, UiNotificationTypeId.ViralityRewardReceived, "ui-notification-viralityRewardReceived");
	}

	/// <summary>
	/// Skipped when the completion time falls before the last normalization mark; otherwise the
	/// text gets the building type name and its level.
	/// </summary>
	public void BuildingCompleted(SceneObject building, DateTime? time = null) {
		if (AlreadyNotified(time)) return;
		EnqueueNotification(building, UiNotificationTypeId.BuildingCompleted, "ui-notification-buildingCompleted",
			building.Type.Name, building.Level);
	}

	/// <summary>
	/// upgraded tells a finished upgrade from a newly built building.
	/// </summary>
	public void BuildingCompleted(ExternalBuilding building, bool upgraded) {
		// The same type id is used for both cases; only the text differs, with "upgraded" for a
		// finished upgrade and "completed" for a new building.
		EnqueueNotification(building.Id, UiNotificationTypeId.ExternalBuildingCompleted,
			upgraded ? "ui-notification-externalBuildingUpgraded" : "ui-notification-externalBuildingCompleted",
			building.Type.Name, building.ConstructionInfo.Level);
	}

	public void ExternalBuildingRepaired(ExternalBuilding building) {
		EnqueueNotification(building.Id, UiNotificationTypeId.ExternalBuildingRepaired, "ui-notification-externalBuildingRepaired", building.Type.Name);
	}

	public void ExternalBuildingDeployed(ExternalBuilding building) {
		EnqueueNotification(building.Id, UiNotificationTypeId.ExternalBuildingDeployed, "ui-notification-externalBuildingDeployed", building.Type.Name);
	}

	public void ExternalBuildingInStorage(ExternalBuilding building) {
		EnqueueNotification(building.Id, UiNotificationTypeId.ExternalBuildingInStorage, "ui-notification-externalBuildingInStorage", building.Type.Name);
	}

	/// <summary>
	/// Carries the prize on the notification with id 0 so the UI can show what was collected.
	/// </summary>
	public void ExternalBuildingCollectPrize(UserPrize prize) {
		var notification = new Notification(0, UiNotificationTypeId.ExternalBuildingPrizeCollected) {
			Prize = prize
		};
		EnqueueNotification(notification, "ui-notification-rewardReceived");
	}

	public void WisdomSkillActivated(int skillId) {
		EnqueueNotification(skillId, UiNotificationTypeId.WisdomSkillActivated, "ui-notification-wisdomSkillActivated");
	}

	/// <summary>
	/// Follows the same time check as BuildingCompleted, with the technology's type name and level.
	/// </summary>
	public void TechnologyResearchCompleted(SceneObject technology, DateTime? time = null) {
		if (AlreadyNotified(time)) return;
		EnqueueNotification(technology, UiNotificationTypeId.TechnologyResearchCompleted, "ui-notification-technologyResearchCompleted",
			technology.Type.Name, technology.Level);
	}

	/// <summary>
	/// The skill's display name comes from static skill data looked up by its type id, not from the
	/// skill object.
	/// </summary>
	public void SkillResearchCompleted(Skill skill, DateTime? time = null) {
		if (AlreadyNotified(time)) return;

		var skillType = StaticData.Current.SkillData.GetSkillType(skill.TypeId);

		EnqueueNotification(skill, UiNotificationTypeId.SkillResearchCompleted, "ui-notification-SkillResearchCompleted",
			skillType.Name, skill.ConstructionInfo.Level);
	}

	/// <summary>
	/// The text gets the troop type name from static data and the order's total count, for example
	/// a type name and 50.
	/// </summary>
	public void TrainingCompleted(TroopsOrder order, DateTime? time = null) {
		if (AlreadyNotified(time)) return;

		var troopsType = StaticData.GetObjectType(order.TypeId);

		EnqueueNotification(order, UiNotificationTypeId.TrainingCompleted, "ui-notification-TrainingCompleted",
			troopsType.Name, order.TotalCount);
	}

	/// <summary>
	/// Only units owned by the current user produce a notification. Among those, bunker troops are
	/// checked first, then trading payloads, and everything else counts as a plain return.
	/// </summary>
	public void UnitArrivedToOwner(Unit unit, DateTime? time = null) {
		if (AlreadyNotified(time)) return;

		if (AppModel.UserId == unit.OwnerUserId) {
			if (unit.TroopsPayload != null && unit.TroopsPayload.Order == TroopsOrderId.Bunker) {
				EnqueueNotification(unit, UiNotificationTypeId.UnitReturnedFromBunker, "ui-notification-UnitReturnedFromBunker");
			} else if (unit.TradingPayload != null) {
				EnqueueNotification(unit, UiNotificationTypeId.TradingUnitReturned, "ui-notification-TradingUnitReturned");
			} else {
				EnqueueNotification(unit, UiNotificationTypeId.UnitArrivedBack, "ui-notification-UnitArrivedBack");
			}
		}
	}

	/// <summary>
	/// Only the user's own troop units matter here. Bunker arrivals always notify. Reinforcements
	/// notify only when the target type is UserOrLocation, and other orders produce nothing.
	/// </summary>
	public void UnitArrivedToTarget(Unit unit, DateTime? time = null) {
		if (AlreadyNotified(time)) return;

		if (unit.TroopsPayload != null && AppModel.UserId == unit.OwnerUserId) {
			switch (unit.TroopsPayload.Order) {
				case TroopsOrderId.Bunker:
					EnqueueNotification(unit, UiNotificationTypeId.UnitInBunker, "ui-notification-UnitInBunker");
					break;
				case TroopsOrderId.Reinforcement:
					if (unit.TargetTypeId == MapObjectTypeId.UserOrLocation) {
						EnqueueNotification(unit, UiNotificationTypeId.ReinforcementUnitArrived, "ui-notification-ReinforcementUnitArrived");
					}
					break;
			}
		}
	}

	/// <summary>
	/// Warns the user about troops sent at them by someone else. Their own units, units without
	/// troops and units aimed at other users return early.
	/// </summary>
	public void UnitAdded(Unit unit) {
		if (unit.OwnerUserId == AppModel.UserId || unit.TroopsPayload == null || unit.TargetUserId != AppModel.UserId) return;
		// Attack, robbery and occupation share one alert; reinforcement gets its own. Any other
		// order is ignored.
		switch (unit.TroopsPayload.Order) {
			case TroopsOrderId.Attack:
			case TroopsOrderId.Robbery:
			case TroopsOrderId.Occupation:
				EnqueueNotification(unit, UiNotificationTypeId.AttackWasSentToMe, "ui-notification-userAttacked");
				break;
			case TroopsOrderId.Reinforcement:
				EnqueueNotification(unit, UiNotificationTypeId.ReinforcementWasSentToMe, "ui-notification-reinforcement");
				break;
		}
	}

	public void NickChanged() {
		EnqueueNotification(UiNotificationTypeId.NickChanged, "ui-notification-NickChanged");
	}

	public void AvatarChanged() {
		EnqueueNotification(UiNotificationTypeId.AvatarChanged, "ui-notification-AvatarChanged");
	}

	public void CharacterChanged() {
		EnqueueNotification(UiNotificationTypeId.ChangeCharacter, "ui-notification-CharacterChanged");
	}

	public void HospitalTroopsResurrected() {
		EnqueueNotification(UiNotificationTypeId.TroopsResurrected, "ui-notification-HospitalTroopsResurrected");
	}
	
	public void AntigenSent() {
		EnqueueNotification(UiNotificationTypeId.AntigenSent, "ui-notification-AntigenSent");
	}
	
	public void MineResourcesCollected() {
		EnqueueNotification(UiNotificationTypeId.MineResourcesCollected, "ui-notification-MineResourcesCollected");
	}
	
	public void TroopsMutated() {
		EnqueueNotification(UiNotificationTypeId.TroopsMutated, "ui-notification-TroopsMutated");
	}

	public void GoldMoneyAdded(int goldMoneyCount) {
		EnqueueNotification(UiNotificationTypeId.GoldMoneyAdded, "ui-notification-crystallsCount", goldMoneyCount);
	}

	/// <summary>
	/// With crystals included the text takes the count and the points; with zero or fewer crystals
	/// it falls back to a text that takes only the points.
	/// </summary>
	public void BlueLightAdded(int goldMoneyCount, double blueLightPoints) {
		if (goldMoneyCount > 0) {
			EnqueueNotification(UiNotificationTypeId.BluelightAdded, "ui-notification-crystallsCountWithBluelight", goldMoneyCount, blueLightPoints);
		} else {
			EnqueueNotification(UiNotificationTypeId.BluelightAdded, "ui-notification-specialOfferWithBluelight", blueLightPoints);
		}
	}

	public void FinishConversionJob() {
		EnqueueNotification(UiNotificationTypeId.FinishConversionJob, "ui-notification-finishConversionJob");
	}

	public void StaticBonusItemReceived(long itemId) {
		// Buffered in the side list until FlushSideNotifications.
		EnqueueSideNotification(itemId, UiNotificationTypeId.StaticBonusItemReceived, "ui-notification-staticBonusItemReceived");
	}

	public void AllianceMissionStarted() {
		EnqueueNotification(UiNotificationTypeId.AllianceMissionStarted, "ui-notification-allianceMissionStarted");
	}

	/// <summary>
	/// Like ExternalBuildingCollectPrize, the prize rides on a notification with id 0.
	/// </summary>
	public void SessionChestReceived(UserPrize prize) {
		var notification = new Notification(0, UiNotificationTypeId.SessionChestReceived) {
			Prize = prize
		};
		EnqueueNotification(notification, "ui-notification-rewardReceived");
	}

	public void TradingUnitSent() {
		EnqueueNotification(UiNotificationTypeId.TradingUnitSent, "ui-notification-tradingUnitSent");
	}

	public void FreeGiftSend() {
		EnqueueNotification(UiNotificationTypeId.FreeGiftsSent, "forms-viralityForm-giftsSentMessage");
	}

	/// <summary>
	/// Crystals in the payload choose the gold variant; otherwise, including when resources is
	/// null, the plain resources variant is used and carries whatever was passed.
	/// </summary>
	public void ResourcesSentOnTower(long towerId, Resources resources) {
		if (resources != null && resources.GoldMoney > 0) {
			var goldNotification = new Notification(towerId, UiNotificationTypeId.GoldMoneySentOnTower) {
				Resources = resources
			};
			EnqueueNotification(goldNotification, "ui-notification-CrystalsSentOnTower");
		} else {
			var notification = new Notification(towerId, UiNotificationTypeId.ResourcesSentOnTower) {
				Resources = resources
			};
			EnqueueNotification(notification, "ui-notification-ResourcesSentOnTower");
		}
	}

	/// <summary>
	/// Translates an incoming message into a notification by its body type; message types not
	/// listed produce nothing.
	/// </summary>
	public void MessageReceived(Message message) {
		if (message == null || message.Body == null) return;
		switch (message.Body.TypeId) {
			case MessageTypeId.BattleResult: {
				var battleResult = message.Body.BattleResult;
				if (battleResult == null) return;
				// Branches on the attacker's order; orders other than attack, robbery, occupation
				// and intelligence fall through without a notification.
				switch (battleResult.AttackerTroopsOrder) {
					case TroopsOrderId.Attack:
					case TroopsOrderId.Robbery:
					case TroopsOrderId.Occupation: {
						// A non-negative SectorUserId refers to a user's sector. There the
						// attacker being the current user, a raid result, or neither picks the
						// notification.
						if (battleResult.SectorUserId >= 0) {
							if (battleResult.AttackerUserId == AppModel.UserId) {
								EnqueueNotification(message, UiNotificationTypeId.BattleUnitArrived, "ui-notification-BattleUnitArrived");
							}
							else if (battleResult.RaidResult != null) {
								EnqueueNotification(message, UiNotificationTypeId.ReinforcementUnitArrivedToRaidLocation, "ui-notification-ReinforcementUnitArrived");
							}
							else {
								EnqueueNotification(message, UiNotificationTypeId.BattleUnitArrivedToMe, "ui-notification-BattleUnitArrivedToMe");
							}
						} else {
							// A negative SectorUserId refers to a location note indexed by its
							// negation, so -42 reads LocationNotes[42]. Anything that is not a
							// known tower is ignored.
							var locationNote = AppModel.LocationNotes[-battleResult.SectorUserId];
							if (locationNote == null || !locationNote.IsTower) return;
							// A negative attacker id gets its own emitter attack text, kept apart
							// from real players attacking the emitter.
							if (battleResult.AttackerUserId < 0) {
								EnqueueNotification(message, UiNotificationTypeId.MorganaAttacksEmitter, "ui-notification-MorganaAttacksEmitter");
							} else if (battleResult.AttackerUserId == AppModel.UserId) {
								EnqueueNotification(message, UiNotificationTypeId.BattleUnitArrived, "ui-notification-BattleUnitArrived");
							} else {
								EnqueueNotification(message, UiNotificationTypeId.PlayerAttacksEmitter, "ui-notification-PlayerAttacksEmitter");					
							}
						}
						break;
					}
					case TroopsOrderId.Intelligence: {
						// The current user's own scouting gets one text. Scouting by others picks
						// a text from what was scouted: a user sector, a tower or a mine.
						if (battleResult.AttackerUserId == AppModel.UserId) {
							EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrivedToUser, "ui-notification-IntelligenceUnitArrived");
						} else {
							var sector = AppModel.LocationNotes[-battleResult.SectorUserId];
							// A positive sector id, or no matching location note, is treated as a
							// user's sector. Locations that are neither tower nor mine produce
							// nothing.
							if (battleResult.SectorUserId > 0 || sector == null) {
								EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrived, "ui-notification-IntelligenceUnitArrivedToUser");
							}
							else if (sector.IsTower) {
								EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrived, "ui-notification-IntelligenceUnitArrived-tower");	
							} else if (sector.IsMine) {
								EnqueueNotification(message, UiNotificationTypeId.IntelligenceUnitArrived, "ui-notification-IntelligenceUnitArrived-mine");
							}
						}
						break;
					}
				}
				break;
			}
			case MessageTypeId.ReinforcmentArrived: {
				EnqueueNotification(message, UiNotificationTypeId.ReinforcementArrivedToMe, "ui-notification-reinforcementArrived");
				break;
			}
			case MessageTypeId.TeleportationSucceeded: {
				EnqueueNotification(UiNotificationTypeId.SuccesfulTeleportation, "ui-notification-SuccesfulTeleportation");
				break;
			}
			case MessageTypeId.TeleportationFailed: {
				EnqueueNotification(UiNotificationTypeId.UnsuccesfulTeleportation, "ui-notification-UnsuccesfulTeleportation");
				break;
			}
			case MessageTypeId.AllianceRequestAccepted: {
				EnqueueNotification(UiNotificationTypeId.AllianceRequestAccepted, "ui-notification-AllianceRequestAccepted");
				break;
			}
			case MessageTypeId.ResourcesArrived: {
				// Negative sender ids are skipped. A null sender passes this check and then
				// compares unequal to the user id, so it gets the arrived-to-me text.
				if (message.Body.UserIdFrom != null && message.Body.UserIdFrom < 0) return;
				if (AppModel.UserId == message.Body.UserIdFrom) {
					EnqueueNotification(UiNotificationTypeId.TradingUnitArrived, "ui-notification-TradingUnitArrived");
				} else {
					EnqueueNotification(UiNotificationTypeId.TradingUnitArrivedToMe, "ui-notification-TradingUnitArrivedToMe");
				}
				break;
			}
		}
	}

	/// <summary>
	/// GemCrafting below reuses the GemActivated type id, so both share one settings switch in
	/// CanShow.
	/// </summary>
	public void GemActivated() {
		EnqueueNotification(UiNotificationTypeId.GemActivated, "popups-gems-gemActivated");
	}

	public void GemCrafting() {
		EnqueueNotification(UiNotificationTypeId.GemActivated, "popups-gems-gemUpgrade");
	}

	/// <summary>
	/// Branch order decides the result: resources data is tested first, then the 2600 to 2603 id
	/// range, then VIP activators, static bonus packs and daily resets. Only after those does a
	/// plain purchase count as bought.
	/// </summary>
	public void ItemActivated(BlackMarketItem item, bool itemBuyed) {
		if (item.ResourcesData != null) {
			// Activating a resource item with crystals reports the crystal count; buying one
			// reports a purchase; any other resource item uses the generic activation text.
			if (!itemBuyed && item.ResourcesData.Resources.GoldMoney > 0) {
				EnqueueNotification(UiNotificationTypeId.GoldMoneyAdded, "ui-notification-crystallsCount", item.ResourcesData.Resources.GoldMoney);
			} else if (itemBuyed) {
				BlackmarketItemBought(item);
			} else {
				EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemActivated, "ui-notification-resetDailyItemActivated", item.Name);
			}
		} else if (item.Id >= 2600 && item.Id <= 2603) {
			EnqueueNotification(item.Id, UiNotificationTypeId.AllianceMissionChestReceived, "ui-notification-resetDailyItemActivated", item.Name);
		} else if (item.VipActivatorData != null) {
			if (itemBuyed) {
				BlackmarketItemBought(item);
			} else {
				EnqueueNotification(item.Id, UiNotificationTypeId.VipActivatorUsed, "ui-notification-vipActivatorApplied", item.Name);
			}
		} else if (item.StaticBonusPackData != null) {
			// Bonus pack activations pass no format arguments, so the reward text is used as
			// localized.
			EnqueueNotification(item.Id, UiNotificationTypeId.ItemActivated, "ui-notification-rewardReceived");
		} else if (item.ResetDaily != null) {
			EnqueueNotification(item.Id, UiNotificationTypeId.ResetDailyActivated, "ui-notification-resetDailyItemActivated", item.Name);
		} else if (itemBuyed) {
			BlackmarketItemBought(item);
		} else if (item.ChestData != null) {
			// Chest items show a fixed localized name instead of the item's own name.
			EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemActivated, "ui-notification-resetDailyItemActivated", Localizer.Instance.Localize("forms-blackMarket-items-vipTab-gemChest"));			
		} else {
			EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemActivated, "ui-notification-resetDailyItemActivated", item.Name);
		}
	}

	/// <summary>
	/// A null item still notifies, just without an item id.
	/// </summary>
	public void BlackmarketItemBought(BlackMarketItem item) {
		if (item == null) {
			EnqueueNotification(UiNotificationTypeId.BlackMarketItemBought, "ui-notification-BlackMarketItemWasBought");
		} else {
			EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemBought, "ui-notification-BlackMarketItemWasBought");	
		}
	}

	public void CancelUnitItemActivated() {
		EnqueueNotification(UiNotificationTypeId.CancelUnit, "ui-notification-cancelUnitItemActivated");
	}

	/// <summary>
	/// Troop and drawing purchases are reported only when the id resolves to a static object type;
	/// unknown ids are dropped silently.
	/// </summary>
	public void BlackMarketTroopsBought(int typeId, int count) {
		var troopsType = StaticData.GetObjectType(typeId);
		if (troopsType != null) {
			EnqueueNotification(typeId, UiNotificationTypeId.BlackMarketUnitWasBought, "ui-notification-BlackMarketUnitBought", troopsType.Name, count);
		}
	}
	
	public void BlackMarketDrawingBought(int itemId, int count) {
		var troopsType = StaticData.GetObjectType(itemId);
		if (troopsType != null) {
			EnqueueNotification(itemId, UiNotificationTypeId.BlackMarketDrawingWasBought, "ui-notification-BlackMarketDrawingBought", troopsType.Name, count);
		}
	}

	public void BlackMarketSkinActivated(SectorSkinType skinType) {
		EnqueueNotification(skinType.Id, UiNotificationTypeId.BlackMarketSkinWasBought, "ui-notification-BlackMarketSkinWasBought");
	}

	public void BlackMarketCaravanBoostBought() {
		EnqueueNotification(UiNotificationTypeId.BlackMarketCaravansBoostWasBought, "ui-notification-BlackMarketItemWasBought");
	}

	public void BlackMarketExtraUsersBought() {
		EnqueueNotification(UiNotificationTypeId.BlackMarketExtraUsersWasBought, "ui-notification-BlackMarketItemWasBought");
	}

	public void BlackMarketSkillPoinsBought() {
		EnqueueNotification(UiNotificationTypeId.BlackMarketSkillPointWasBought, "ui-notification-BlackMarketItemWasBought");
	}

	public void BlackMarketItemBought(BlackMarketItem item) {
		EnqueueNotification(item.Id, UiNotificationTypeId.BlackMarketItemBought, "ui-notification-BlackMarketItemWasBought");
	}

	public void InventoryUpgraded(SceneObject item) {
		EnqueueNotification(item, UiNotificationTypeId.InventoryUpgraded, "ui-notification-inventoryUpgraded");
	}

	public void InventoryDestroyed(SceneObject item) {
		EnqueueNotification(item, UiNotificationTypeId.InventoryDestroyed, "ui-notification-inventoryDestroyed");
	}

	public void AllianceInviteSent() {
		EnqueueNotification(UiNotificationTypeId.AllianceInviteSent, "ui-notification-AllianceInviteSent");
	}

	public void AcceptAllianceInvitation() {
		EnqueueNotification(UiNotificationTypeId.AllianceInvitationAccepted, "ui-notification-AllianceInvitationAccepted");
	}

	/// <summary>
	/// The achievement type travels on the notification so the UI can tell which alliance bonus was
	/// received.
	/// </summary>
	public void AllianceAchievementBonusReceived(AllianceAchievementTypeId typeId) {
		Notification allianceNotification = new Notification(0, UiNotificationTypeId.AllianceAchievementBonusReceived) {
			AllianceAchievementTypeId = typeId
		};
		EnqueueNotification(allianceNotification, "ui-notification-AllianceAchievementBonusReceived");
	}

	public void AllianceCityTeleported() {
		EnqueueNotification(UiNotificationTypeId.SuccesfulAllianceCityTeleportation, "ui-notification-succesfulCityTeleportation");
	}

	/// <summary>
	/// Construction help requests get their own created and closed texts. Reinforcement, resources
	/// and attack requests share a generic pair, and other request types are ignored.
	/// </summary>
	public void AllianceHelpRequestsChanged(AllianceHelpRequestTypeId typeId, bool isCompleted) {
		switch (typeId) {
			case AllianceHelpRequestTypeId.Buildings: {
				if (isCompleted) {
					EnqueueNotification(UiNotificationTypeId.AllianceBuildingHelpRequestClosed, "ui-notification-clanHelp-constructionHelpRequestClosed");
				} else {
					EnqueueNotification(UiNotificationTypeId.AllianceBuildingHelpRequestCreated, "ui-notification-clanHelp-constructionHelpRequestCreated");
				}
				break;
			}
			case AllianceHelpRequestTypeId.Reinforcement:
			case AllianceHelpRequestTypeId.Resources:
			case AllianceHelpRequestTypeId.AttackSector:
			case AllianceHelpRequestTypeId.AttackTower:
			case AllianceHelpRequestTypeId.AttackAllianceCity: {
				if (isCompleted) {
					EnqueueNotification(UiNotificationTypeId.AllianceHelpRequestCreated, "ui-notification-clanHelp-helpRequestCreated");
				} else {
					EnqueueNotification(UiNotificationTypeId.AllianceHelpRequestClosed, "ui-notification-clanHelp-helpRequestClosed");
				}
				break;
			}
		}
	}

	/// <summary>
	/// Notifications without a subject use id 0.
	/// </summary>
	private void EnqueueNotification(UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
		EnqueueNotification(0, typeId, localizationKey, objects);
	}

	private void EnqueueNotification(long id, UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
		EnqueueNotification(new Notification(id, typeId), localizationKey, objects);
	}

	/// <summary>
	/// Wraps a game object that implements IUpdatable so the notification can refer to it. It is
	/// created under UserReadGuard.Current.
	/// </summary>
	private void EnqueueNotification<T>(T obj, UiNotificationTypeId typeId, string localizationKey, params object[] objects) where T : class, IUpdatable<T> {
		EnqueueNotification(new Notification<T>(UserReadGuard.Current, obj, typeId), localizationKey, objects);
	}

	/// <summary>
	/// Central path for direct notifications: a type muted in settings is dropped before any
	/// localization work. Otherwise the text is formatted, the counter raised, the notification
	/// queued and the NotificationAdded signal enqueued, in that order.
	/// </summary>
	private void EnqueueNotification(Notification notification, string localizationKey, params object[] objects) {
		if (!CanShow(notification)) {
			return;
		}
		var message = Localizer.Instance.Localize(localizationKey);
		// string.Format is used only when arguments are present, so a text with literal braces and
		// no arguments is left as is.
		notification.Message = objects == null || objects.Length == 0 ? message : string.Format(message, objects);
		// Interlocked keeps the counter correct even if another thread touches it at the same
		// time.
		Interlocked.Increment(ref NotificationCounter);
		Notifications.Enqueue(notification);
		NotificationAdded.Enqueue();
	}

	private void EnqueueSideNotification(UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
		EnqueueSideNotification(0, typeId, localizationKey, objects);
	}

	private void EnqueueSideNotification(long id, UiNotificationTypeId typeId, string localizationKey, params object[] objects) {
		EnqueueSideNotification(new Notification(id, typeId), localizationKey, objects);
	}
	
	private void EnqueueSideNotification<T>(T obj, UiNotificationTypeId typeId, string localizationKey, params object[] objects) where T : class, IUpdatable<T> {
		EnqueueSideNotification(new Notification<T>(UserReadGuard.Current, obj, typeId), localizationKey, objects);
	}

	/// <summary>
	/// Same settings check and formatting as the direct path, but the notification only joins
	/// SideNotifications. No counter change and no signal happen until a flush.
	/// </summary>
	private void EnqueueSideNotification(Notification notification, string localizationKey, params object[] objects) {
		if (!CanShow(notification)) {
			return;
		}
		var message = Localizer.Instance.Localize(localizationKey);
		notification.Message = objects == null || objects.Length == 0 ? message : string.Format(message, objects);
		SideNotifications.Add(notification);
	}

	/// <summary>
	/// Moves every held side notification onto the main queue in the order they were added,
	/// counting each one, then empties the buffer. The added signal is enqueued even when the
	/// buffer was empty.
	/// </summary>
	public void FlushSideNotifications() {
		foreach (var notification in SideNotifications) {
			Interlocked.Increment(ref NotificationCounter);
			Notifications.Enqueue(notification);
		}
		SideNotifications.Clear();
		NotificationAdded.Enqueue();
	}

	/// <summary>
	/// Decides visibility from the user's internal settings. A -1 entry overrides everything: true
	/// hides all notifications and false shows all of them, even types switched off individually.
	/// </summary>
	private bool CanShow(Notification notification) {
		var data = GameData.UnityNotificationData;
		if (data != null && data.InternalNotificationSettings != null) {
			bool value;
			if (data.InternalNotificationSettings.TryGetValue(-1, out value)) {
				return !value;
			}
			// Without a global entry, a type mapped to false is hidden. Types that are missing or
			// mapped to true are shown, as is everything when no settings exist.
			if (data.InternalNotificationSettings.TryGetValue((int)notification.TypeId, out value) && !value) {
				return false;
			}
		}
		return true;
	}
}
}
