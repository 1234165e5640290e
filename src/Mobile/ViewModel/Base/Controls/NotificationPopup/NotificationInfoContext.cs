/*
 * Fills a notification popup's display state from one Notification. Set asks NotificationHelper
 * for an icon type, stores it in IconTypeId, and SetInfo then hands off to a per-kind helper. The
 * helpers resolve what the notification refers to: a building, troop order, technology, inventory
 * item, skill, quest, global event or black-market item. From that they write description text and
 * icon indices into the readonly property objects, mostly using notification.Message as a
 * string.Format template. _objectTypeIdTemp is shared scratch state: SetInfo zeroes it,
 * SetObjectNotificationInfo may raise it, and SetInfo publishes it to ObjectTypeId at the end.
 * Only ObjectTypeId is reset on every call; any other property keeps its earlier value when a
 * branch does not write it.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls.NotificationPopup {
    /// <summary>
    /// Each public property is overwritten in place by Set, so one instance can be reused for
    /// successive notifications.
    /// </summary>
    public class NotificationInfoContext : RefreshableContext {
        /// <summary>
        /// The int value of this enum is what ObjectTypeId carries. Varia is 0, the same as the
        /// value SetInfo resets to, so "no object resolved" and "plain object" both publish 0.
        /// </summary>
        private enum NotificationObjectType {
            Varia,
            Technology,
            Troops,
            Inventory,
        }

        /// <summary>
        /// Stored in IconTypeId as its int position, so inserting or reordering members changes the
        /// numbers already in use. SetInfo's switch has a case for every member.
        /// </summary>
        public enum NotificationIconType {
            UserAvatar,
            Object,
            VariaTypes,
            AchievemetQuest,
            Skill,
            DailyQuest,
            AllianceMission,
            StaticBonus,
            ResourceConversion,
            Teleportation,
            Gems,
            Tournament,
            VipActivators,
            FreeGifts,
            GemChest,
            MorganaAttacks,
            Building,
            ResetDailyitem,
            ExpiredEffect,
            CancelUnitItem,
            CharacterAvatar,
            DragonAbility,
            BuildFortress,
            DynamicMine,
        }

        /// <summary>
        /// Only meaningful during a single SetInfo call; every other method reads or writes it only
        /// through SetObjectNotificationInfo.
        /// </summary>
        private int _objectTypeIdTemp;

        public readonly IntProperty IconTypeId = new IntProperty();
        public readonly IntProperty IconId = new IntProperty();
        public readonly IntProperty VariaIconId = new IntProperty();
        public readonly IntProperty TypeId = new IntProperty();
        /// <summary>
        /// Index is shared by several branches with different meanings: troop type, building type
        /// id, object type id, quest category, rareness, or dynamic-mine action type.
        /// </summary>
        public readonly IntProperty Index = new IntProperty();
        public readonly IntProperty IconIndex = new IntProperty();
        public readonly IntProperty InventoryItem = new IntProperty();
        public readonly IntProperty Avatar = new IntProperty();
        public readonly IntProperty AvatarId = new IntProperty();
        public readonly IntProperty AbilityId = new IntProperty();

        public readonly BoolProperty Animation = new BoolProperty();
        public readonly Property<SceneObjectType> ObjectType = new Property<SceneObjectType>();
        public readonly IntProperty CurrentLevel = new IntProperty();
        public readonly IntProperty ObjectTypeId = new IntProperty();
        public readonly StringProperty DescriptionText = new StringProperty();
        public readonly StringProperty TextureName = new StringProperty();
        public readonly IntProperty AvatarIndex = new IntProperty();

        /// <summary>
        /// Returns without touching any property when the notification is null or no icon type is
        /// found. IconTypeId is written before SetInfo runs, so it is set even if the chosen helper
        /// later bails out.
        /// </summary>
        public void Set(UserReadGuard user, Notification notification) {
            if (notification == null) {
                return;
            }
            var notificationIconType = NotificationHelper.GetNotificationIconType(user, notification);
            if (notificationIconType == null) {
                return;
            }
            IconTypeId.Set((int)notificationIconType);
            SetInfo(user, notification, notificationIconType.Value);
        }

        /// <summary>
        /// Checks technology, then troop, then inventory item, so a type flagged as more than one
        /// takes the first match. Anything else is Varia; null only comes back for a null input.
        /// </summary>
        private static NotificationObjectType? GetNotificationObjectType(SceneObjectType sceneObjectType) {
            if (sceneObjectType == null) {
                return null;
            }
            if (sceneObjectType.IsTechnology) {
                return NotificationObjectType.Technology;
            }
            if (sceneObjectType.IsTroop) {
                return NotificationObjectType.Troops;
            }
            if (sceneObjectType.IsInventoryItem) {
                return NotificationObjectType.Inventory;
            }
            return NotificationObjectType.Varia;
        }

        private void SetInfo(UserReadGuard user, Notification notification, NotificationIconType notificationIconType) {
            // Zeroed first so an earlier notification's object kind cannot leak into this one's
            // ObjectTypeId.
            _objectTypeIdTemp = 0;
            switch (notificationIconType) {
                case NotificationIconType.UserAvatar:
                    SetDecription(notification.Message, string.Empty);
                    SetUserAvatar();
                    break;
                case NotificationIconType.CharacterAvatar:
                    SetDecription(notification.Message, string.Empty);
                    SetCharacterAvatar();
                    break;
                // Object, Building and DragonAbility all share the object path. The icon type is
                // passed on because SetQuestIcon, reached through QuestCompleted, fills different
                // properties for Building/Object than for DragonAbility.
                case NotificationIconType.Object:
                case NotificationIconType.Building:
                    SetObjectNotificationInfo(user, notification, notificationIconType);
                    break;
                case NotificationIconType.DragonAbility:
                    SetObjectNotificationInfo(user, notification, notificationIconType);
                    break;
                case NotificationIconType.VariaTypes:
                    SetVariaTypesNotificationInfo(user, notification);
                    break;
                case NotificationIconType.AchievemetQuest:
                case NotificationIconType.BuildFortress:
                case NotificationIconType.GemChest:
                case NotificationIconType.DynamicMine:
                    SetQuestInfo(user, notification, notificationIconType);
                    break;
                case NotificationIconType.DailyQuest:
                    // ObjectId is cast to int and used as a quest id only when the notification
                    // carries no quest-state reference.
                    SetDailyQuestInfo(user, notification, (int)notification.ObjectId, notification.Message);
                    break;
                case NotificationIconType.Skill:
                    SetSkillInfo(user, notification, notification.Message);
                    break;
                case NotificationIconType.AllianceMission:
                    SetAllianceMissionInfo(user, notification.Message);
                    break;
                case NotificationIconType.StaticBonus:
                    SetStaticBonusInfo(notification, notification.Message);
                    break;
                case NotificationIconType.ResourceConversion:
                case NotificationIconType.MorganaAttacks:
                    DescriptionText.Set(notification.Message);
                    break;
                case NotificationIconType.Teleportation:
                    SetTeleportationInfo(user, notification);
                    break;
                case NotificationIconType.Gems:
                    // Gem notifications for a completed quest get full quest info and icons; every
                    // other gem notification shows its message as is.
                    if (notification.TypeId == UiNotificationTypeId.QuestCompleted) {
                        SetQuestInfo(user, notification, notificationIconType);
                    } else {
                        DescriptionText.Set(notification.Message);
                    }
                    break;
                case NotificationIconType.Tournament:
                    SetTournamentBonusCoeffInfo(user, notification);
                    break;
                case NotificationIconType.VipActivators:
                    SetVipActivatorInfo(notification);
                    break;
                case NotificationIconType.FreeGifts:
                    // An empty name makes SetDecription use the message verbatim, so braces in it
                    // are not treated as format items.
                    SetDecription(notification.Message, string.Empty);
                    break;
                case NotificationIconType.ResetDailyitem:
                    SetResetDailyItemInfo(notification);
                    break;
                case NotificationIconType.ExpiredEffect:
                    SetExpiredEffectInfo(notification);
                    break;
                case NotificationIconType.CancelUnitItem:
                    SetDecription(notification.Message, string.Empty);
                    break;
            }

            // Published once at the end, after whichever helper ran, so a helper that returns
            // early still leaves 0 here.
            ObjectTypeId.Set(_objectTypeIdTemp);
        }

        /// <summary>
        /// VariaIconId is always set from the notification type id, even when the text branch below
        /// finds no quest and writes no description.
        /// </summary>
        private void SetVariaTypesNotificationInfo(UserReadGuard user, Notification notification) {
            SetDescriptionIcon(notification.TypeId);
            switch (notification.TypeId) {
                case UiNotificationTypeId.GlobalMissionCompleted:
                    SetGlobalMissiontText(user, notification.Message);
                    break;
                case UiNotificationTypeId.PvpQuestCompleted:
                    SetPvpQuestText(user, notification.Message);
                    break;
                case UiNotificationTypeId.RaidStoryCompleted:
                    SetRaidStoryQuestText(user, notification);
                    break;
                default:
                    // Notification types without a dedicated text helper show their message
                    // verbatim.
                    SetDecription(notification.Message, string.Empty);
                    break;
            }
        }

        /// <summary>
        /// Each branch returns the scene object type it resolved, or null. Notification types not
        /// listed keep sceneObjectType null, so only the object kind is skipped and
        /// _objectTypeIdTemp stays 0.
        /// </summary>
        private void SetObjectNotificationInfo(UserReadGuard user, Notification notification, NotificationIconType notificationIconType) {
            SceneObjectType sceneObjectType = null;
            switch (notification.TypeId) {
                case UiNotificationTypeId.BuildingCompleted:
                    sceneObjectType = SetBuildingInfo(user, notification, (int)notification.ObjectId, notification.Message);
                    break;
                case UiNotificationTypeId.TrainingCompleted:
                    sceneObjectType = SetOrderInfo(user, notification, notification.Message);
                    break;
                case UiNotificationTypeId.TechnologyResearchCompleted:
                    sceneObjectType = SetTechnologyInfo(user, notification, notification.Message);
                    break;
                case UiNotificationTypeId.InventoryUpgraded:
                case UiNotificationTypeId.InventoryDestroyed:
                    sceneObjectType = SetInventoryInfo(user, notification, notification.Message);
                    break;
                case UiNotificationTypeId.QuestCompleted:
                    sceneObjectType = SetQuestInfo(user, notification, notificationIconType);
                    break;
            }
            if (sceneObjectType == null) {
                return;
            }
            var notificationObjectType = GetNotificationObjectType(sceneObjectType);
            if (notificationObjectType == null) {
                return;
            }
            // For example, a technology research notification yields Technology, so
            // _objectTypeIdTemp becomes 1; a troop order yields Troops, which is 2.
            var index = (int)notificationObjectType;
            _objectTypeIdTemp = index;
            // For troops, Index is recomputed as the troop type. On a quest completion this
            // overwrites the value SetQuestIcon put there; for a training order it repeats what
            // SetOrderInfo already set.
            if (notificationObjectType == NotificationObjectType.Troops) {
                Index.Set((int)TroopsItemHelper.GetTroopType(sceneObjectType.Id));
            }
        }

        /// <summary>
        /// Reads the signed-in user's note from AppModel by AppModel.UserId, not from the user
        /// guard, and stores the avatar texture name derived from it.
        /// </summary>
        private void SetUserAvatar() {
            var userNote = AppModel.UserNotes[AppModel.UserId];
            TextureName.Set(AvatarHelper.GetAvatarString(userNote));
        }

        private void SetCharacterAvatar() {
            var userNote = AppModel.UserNotes[AppModel.UserId];
            // CharacterTypeId is nullable; when it or the note is missing, Avatar keeps its
            // previous value.
            if (userNote == null || userNote.CharacterTypeId == null) {
                return;
            }
            Avatar.Set((int)userNote.CharacterTypeId);
        }

        /// <summary>
        /// With an empty name the text is stored untouched; otherwise the name fills {0}. For
        /// example, "{0} is ready" with "Barracks" becomes "Barracks is ready". String.Format
        /// throws FormatException if the template references an index beyond {0}.
        /// </summary>
        private void SetDecription(string text, string name) {
            var str = name.Equals(string.Empty) ? text : string.Format(text, name);
            DescriptionText.Set(str);
        }

        /// <summary>
        /// The name fills {0} and the level fills {1}. For example, "{0} reached level {1}" with
        /// "Forge" and 5 becomes "Forge reached level 5".
        /// </summary>
        private void SetDecription(string text, string name, int level) {
            DescriptionText.Set(string.Format(text, name, level));
        }

        /// <summary>
        /// Prefers the scene-object reference carried by the notification. Without one, it looks
        /// the building up in the user's sector by typeId, which the caller takes from
        /// notification.ObjectId.
        /// </summary>
        private SceneObjectType SetBuildingInfo(UserReadGuard user, Notification notification, int typeId, string text) {
            var soRef = NotificationHelper.GetSoRef(notification);
            var sceneObject = soRef.IsNull ? user.Sector.GetBuilding(typeId) : soRef.Get(user);
            if (sceneObject == null) {
                return null;
            }
            ObjectType.Set(sceneObject.Type);
            // CurrentLevel holds the preview level computed by BuildingFormatHelper, while the
            // description below formats the object's own Level; the two values can differ.
            var currentLevel = BuildingFormatHelper.GetBuildingPreviewLevel(sceneObject);
            CurrentLevel.Set(currentLevel);
            // Animation mirrors the user's setting; only this building path writes it.
            Animation.Set(AppModel.Settings.AnimationEnabled == SettingState.Enabled);
            Index.Set(sceneObject.TypeId);

            DescriptionText.Set(string.Format(text, sceneObject.Type.Name, sceneObject.Level));
            return sceneObject.Type;
        }

        /// <summary>
        /// Without a scene-object reference there is no fallback lookup: null is returned and no
        /// properties are written.
        /// </summary>
        private SceneObjectType SetTechnologyInfo(UserReadGuard user, Notification notification, string text) {
            var soRef = NotificationHelper.GetSoRef(notification);
            if (soRef.IsNull) {
                return null;
            }
            var sceneObject = soRef.Get(user);
            SetDecription(text, sceneObject.Type.Name);
            ObjectType.Set(sceneObject.Type);
            TypeId.Set(sceneObject.TypeId);
            return sceneObject.Type;
        }

        /// <summary>
        /// The displayed name comes from the static type looked up by the object's TypeId. Upgrades
        /// also format the construction level as {1}; destroyed items format only the name.
        /// </summary>
        private SceneObjectType SetInventoryInfo(UserReadGuard user, Notification notification, string text) {
            var soRef = NotificationHelper.GetSoRef(notification);
            if (soRef.IsNull) {
                return null;
            }
            var sceneObject = soRef.Get(user);
            var sceneObjectType = StaticData.GetObjectType(sceneObject.TypeId);
            if (notification.TypeId == UiNotificationTypeId.InventoryUpgraded) {
                SetDecription(text, sceneObjectType.Name, sceneObject.ConstructionInfo.Level);
            } else {
                SetDecription(text, sceneObjectType.Name);
            }
            InventoryItem.Set(sceneObject.TypeId);
            // Returns the scene object's own Type rather than the static type used for the name;
            // that returned type is what SetObjectNotificationInfo classifies.
            return sceneObject.Type;
        }

        /// <summary>
        /// Resolves the order from the notification, then its static type. The name goes into the
        /// text, the troop type into Index, and the type id into TypeId.
        /// </summary>
        private SceneObjectType SetOrderInfo(UserReadGuard user, Notification notification, string text) {
            var orderRef = NotificationHelper.GetOrderRef(notification);
            if (orderRef.IsNull) {
                return null;
            }
            var order = orderRef.Get(user);
            var sceneObjectType = StaticData.GetObjectType(order.TypeId);
            SetDecription(text, sceneObjectType.Name);
            Index.Set((int)TroopsItemHelper.GetTroopType(sceneObjectType.Id));
            TypeId.Set(sceneObjectType.Id);
            ObjectType.Set(sceneObjectType);
            return sceneObjectType;
        }

        /// <summary>
        /// Description gets the skill name as {0} and its construction level as {1}. If the skill
        /// reference is null, nothing is written.
        /// </summary>
        private void SetSkillInfo(UserReadGuard user, Notification notification, string text) {
            var skillRef = NotificationHelper.GetSkillRef(notification);
            if (skillRef.IsNull) {
                return;
            }
            var skill = skillRef.Get(user);
            SetDecription(text, skill.SkillType.Name, skill.ConstructionInfo.Level);

            int unityIconId;
            // The icon id comes from UnityIcon if it parses as an int, otherwise from IconUrl. For
            // example, "abc" then "7" gives 7; if neither parses, IconId keeps its previous value.
            if (int.TryParse(skill.SkillType.UnityIcon, out unityIconId)) {
                IconId.Set(unityIconId);
            } else {
                int iconId;
                if (int.TryParse(skill.SkillType.IconUrl, out iconId)) {
                    IconId.Set(iconId);
                }
            }
        }

        /// <summary>
        /// Writes nothing, not even the description, when the user has no alliance or no current
        /// mission. The banner name depends on the mission's stats type.
        /// </summary>
        private void SetAllianceMissionInfo(UserReadGuard user, string text) {
            if (!user.Alliance.HasAlliance) {
                return;
            }
            var missionData = user.Alliance.Missions.GetCurrentMission();
            if (missionData == null) {
                return;
            }
            DescriptionText.Set(text);
            TextureName.Set(AllianceMissionsHelper.GetBannerPreviewName(missionData.StatsType));
        }

        private void SetStaticBonusInfo(Notification notification, string text) {
            if (notification == null) {
                return;
            }
            // ObjectId is cast to int and then to BlackMarketItemId. Items without a static bonus
            // type leave both text and icon unchanged.
            var staticBonusType = BlackMarketItemHelper.GetStaticBonusType((BlackMarketItemId)(int)notification.ObjectId);
            if (staticBonusType == null) {
                return;
            }
            DescriptionText.Set(text);
            IconId.Set((int)staticBonusType);
        }

        /// <summary>
        /// Finds the quest state by reference, or else by ObjectId as a quest id. The required
        /// scene object may be missing; the title is then built with a null type and null is
        /// returned, so the object path leaves ObjectTypeId at 0.
        /// </summary>
        private SceneObjectType SetQuestInfo(UserReadGuard user, Notification notification, NotificationIconType notificationIconType) {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);
            var questState = questStateRef.IsNull ? user.Quests.GetStateByQuestId((int)notification.ObjectId) : questStateRef.Get(user);
            if (questState == null) {
                return null;
            }
            var sceneObject = RequiredSceneObjectHelper.GetRequiredSceneObject(user, questState);
            var quest = user.Quests[questState.QuestId];
            var sceneObjectType = sceneObject != null ? sceneObject.Type : null;
            // Icons are set before the description, and even when no scene object was found.
            SetQuestIcon(user, questState, notificationIconType);
            // The message's {0} receives the quest title produced by QuestsHelper.
            DescriptionText.Set(string.Format(notification.Message, QuestsHelper.GetQuestTitle(quest, questState, sceneObjectType, false)));
            return sceneObjectType;
        }

        /// <summary>
        /// Uses the same state lookup as SetQuestInfo but formats the plain quest name as {0} and
        /// sets no icons.
        /// </summary>
        private void SetRaidStoryQuestText(UserReadGuard user, Notification notification) {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);
            var questState = questStateRef.IsNull ? user.Quests.GetStateByQuestId((int)notification.ObjectId) : questStateRef.Get(user);
            if (questState == null) {
                return;
            }
            var quest = user.Quests[questState.QuestId];
            DescriptionText.Set(string.Format(notification.Message, quest.Name));
        }

        /// <summary>
        /// Needs a quest-state reference, with no fallback by id. The bonus coefficient fills {0}.
        /// </summary>
        private void SetTournamentBonusCoeffInfo(UserReadGuard user, Notification notification) {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);
            if (questStateRef.IsNull) {
                return;
            }
            var questState = questStateRef.Get(user);
            var quest = user.Quests[questState.QuestId];
            if (quest == null) {
                return;
            }
            var bonusCoeff = TournamentHelper.GetPointsToBonusCoeff(user, questState);
            if (bonusCoeff == null) {
                return;
            }
            DescriptionText.Set(string.Format(notification.Message, bonusCoeff.Value));
            // TypeId is only set for quests that have statistics weights; otherwise the
            // description is still shown and TypeId keeps its previous value.
            if (quest.StatisticsWeights == null || quest.StatisticsWeights.Count == 0) {
                return;
            }
            TypeId.Set(TournamentHelper.GetTournamentType(quest));
        }

        /// <summary>
        /// The quest comes from the user's current PvP event, not from the notification, whose
        /// ObjectId is ignored here.
        /// </summary>
        private void SetPvpQuestText(UserReadGuard user, string text) {
            var questState = user.GlobalEvents.PvP;
            if (questState == null) {
                return;
            }
            var quest = user.Quests[questState.QuestId];
            DescriptionText.Set(string.Format(text, quest.Name));
        }

        /// <summary>
        /// Like SetPvpQuestText, but reads the user's current global mission.
        /// </summary>
        private void SetGlobalMissiontText(UserReadGuard user, string text) {
            var questState = user.GlobalEvents.GlobalMission;
            if (questState == null) {
                return;
            }
            var quest = user.Quests[questState.QuestId];
            DescriptionText.Set(string.Format(text, quest.Name));
        }

        private void SetDailyQuestInfo(UserReadGuard user, Notification notification, int questId, string text) {
            var questStateRef = NotificationHelper.GetQuestStateRef(notification);
            var questState = questStateRef.IsNull ? user.Quests.GetStateByQuestId(questId) : questStateRef.Get(user);

            if (questState == null) {
                return;
            }
            // Matches descriptions whose QuestId equals the state's PrototypeId minus 180000.
            // SingleOrDefault throws InvalidOperationException if more than one description
            // matches.
            var questDescription = StaticData.Current.DailyQuestData.QuestDescriptions.SingleOrDefault(q => q.QuestId == questState.PrototypeId - 180000);
            if (questDescription == null) {
                return;
            }
            DescriptionText.Set(string.Format(text, questDescription.Name));
            // Both values are shifted to start at zero. For example, DailyQuestTypeId 3 gives
            // IconId 2, and rareness 1 gives Index 0.
            IconId.Set(questDescription.DailyQuestTypeId - 1);
            Index.Set((int)questDescription.Rareness - 1);
        }

        /// <summary>
        /// Only the first completion of the quest state is consulted. IconIndex always gets the
        /// quest category first; the switch below may overwrite it. BuildFortress, GemChest and
        /// Gems get only that category value.
        /// </summary>
        private void SetQuestIcon(UserReadGuard user, QuestState questState, NotificationIconType notificationIconType) {
            if (questState == null) {
                return;
            }
            var completions = questState.Completions;
            var quest = user.Quests[questState.QuestId];
            if (quest == null) {
                return;
            }
            QuestCompletion completion = null;
            if (completions != null && completions.Count > 0) {
                completion = completions[0];
            }
            IconIndex.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, questState));
            switch (notificationIconType) {
                case NotificationIconType.AchievemetQuest:
                    // For achievements the same icon id fills IconId, AvatarId and IconIndex, and
                    // Index takes over the category value.
                    var iconId = QuestsHelper.GetQuestIconId(questState);
                    IconId.Set(iconId);
                    AvatarId.Set(iconId);
                    Index.Set((int)QuestItemHelper.GetQuestCategoryIconType(user, quest, questState));
                    IconIndex.Set(iconId);
                    break;
                case NotificationIconType.Building:
                case NotificationIconType.Object:
                    // The quest icon id is used here as an object type id for static data. The
                    // building level comes from the first completion's ByBuilding, or 0 when there
                    // is none.
                    var sceneObjectType = StaticData.GetObjectType(QuestsHelper.GetQuestIconId(questState));
                    var level = 0;
                    if (completion != null && completion.ByBuilding != null) {
                        level = completion.ByBuilding.Level;
                    }
                    var currentLevel = BuildingFormatHelper.GetBuildingPreviewLevel(sceneObjectType, level);
                    ObjectType.Set(sceneObjectType);
                    Index.Set(sceneObjectType.Id);
                    TypeId.Set(sceneObjectType.Id);
                    CurrentLevel.Set(currentLevel);
                    break;
                case NotificationIconType.DynamicMine:
                    if (completion != null && completion.DynamicMine != null) {
                        Index.Set((int)completion.DynamicMine.ActionType);
                    }
                    break;
                case NotificationIconType.DragonAbility:
                    if (completion != null && completion.ByAbility != null) {
                        AbilityId.Set(completion.ByAbility.AbilityId);
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps the notification type to a description icon index and stores it as VariaIconId.
        /// </summary>
        private void SetDescriptionIcon(UiNotificationTypeId notificationTypeId) {
            VariaIconId.Set((int)NotificationHelper.GetDescriptionIconIndex(notificationTypeId));
        }

        /// <summary>
        /// IconId is 0 to 3 depending on the teleport outcome. Only a successful personal teleport
        /// formats the user's current map position into {0}. Other notification types write
        /// nothing.
        /// </summary>
        private void SetTeleportationInfo(UserReadGuard user, Notification notification) {
            if (notification == null) {
                return;
            }
            switch (notification.TypeId) {
                case UiNotificationTypeId.SuccesfulTeleportation:
                    IconId.Set(0);
                    DescriptionText.Set(string.Format(notification.Message, LocationsHelper.GetMapPosString(user.MapPos)));
                    break;
                case UiNotificationTypeId.UnsuccesfulTeleportation:
                    IconId.Set(1);
                    DescriptionText.Set(notification.Message);
                    break;
                case UiNotificationTypeId.UnsuccesfulAllianceCityTeleportation:
                    IconId.Set(2);
                    DescriptionText.Set(notification.Message);
                    break;
                case UiNotificationTypeId.SuccesfulAllianceCityTeleportation:
                    IconId.Set(3);
                    DescriptionText.Set(notification.Message);
                    break;
            }
        }

        /// <summary>
        /// ObjectId is read as a black-market item id. IconId is the item's daily quest kind minus
        /// one, so kind 1 gives 0. If the item has no daily reset data, nothing is written.
        /// </summary>
        private void SetResetDailyItemInfo(Notification notification) {
            var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)notification.ObjectId);
            if (blackMarketItem == null || blackMarketItem.ResetDaily == null) {
                return;
            }
            IconId.Set((int)blackMarketItem.ResetDaily.DailyQuestKind - 1);
            SetDecription(notification.Message, string.Empty);
        }

        private void SetVipActivatorInfo(Notification notification) {
            var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)notification.ObjectId);
            if (blackMarketItem == null) {
                return;
            }
            // IconId is the item id offset by 500; for example, item 503 gives icon 3.
            IconId.Set(blackMarketItem.Id - 500);
            SetDecription(notification.Message, string.Empty);
        }

        /// <summary>
        /// IconId takes the effect type id as an int, while IconIndex depends on the effect. The
        /// auto-move bunker and the two protection effects map the item id through their helpers;
        /// any other effect uses the raw item id.
        /// </summary>
        private void SetExpiredEffectInfo(Notification notification) {
            var blackMarketItem = StaticData.Current.BlackMarketData.GetType((int)notification.ObjectId);
            if (blackMarketItem == null || blackMarketItem.EffectData == null) {
                return;
            }
            IconId.Set((int)blackMarketItem.EffectData.TypeId);
            switch (blackMarketItem.EffectData.TypeId) {
                case EffectTypeId.UserAutoMoveTroopsBunker:
                    IconIndex.Set(TrophyHelper.GetAutoMoveTroopsBunkerIconId((BlackMarketItemId)blackMarketItem.Id));
                    break;
                case EffectTypeId.UserProtectionIntelligence:
                case EffectTypeId.UserFullProtection:
                    IconIndex.Set(ShieldHelper.GetIconBgIndex((BlackMarketItemId)blackMarketItem.Id));
                    break;
                default:
                    IconIndex.Set(blackMarketItem.Id);
                    break;
            }
            // The auto-move bunker effect replaces the server message with a localized string;
            // other effects keep notification.Message. Either way the text is stored verbatim
            // because the name is empty.
            var msg = blackMarketItem.EffectData.TypeId == EffectTypeId.UserAutoMoveTroopsBunker ? 
                Localizer.Instance.Localize("ui-notification-expiredEffect-autoMoveTroopsBunker") : 
                notification.Message;
            SetDecription(msg, string.Empty);
        }
    }
}
