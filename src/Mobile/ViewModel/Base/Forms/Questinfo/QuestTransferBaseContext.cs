/*
 * Drives the "go to" button of a quest info form. The constructor resolves the quest's required
 * scene object type and a target type once, and sets the button caption from that target.
 * ClickTransfer reads the quest again under a user read guard, then dispatches on the cached
 * target type. Depending on the target, it opens a form, closes forms, or moves the sector view to
 * a building or slot. Targets that need screen-specific behaviour go through virtual hooks that
 * are empty here, so subclasses decide what they do. Clicks also write two static QuestsUtils
 * fields, RecommendedQuestBuildingTypeId and LastInitedQuestPrototype.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;
using Assets.Mobile.ViewModel.Base.Forms.DailyQuests;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.MailForm;
using Assets.Mobile.ViewModel.Base.Forms.Quests;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.ScientificCenter;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Forms.Virality;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
	public abstract class QuestTransferBaseContext : RefreshableContext
	{
		/// <summary>
		/// Assigned only when the constructor receives a non-null reference; ClickTransfer tests
		/// IsNull on it before doing anything.
		/// </summary>
		protected UserRef<QuestState> _questStateRef;

		protected QuestTransferBaseContext(UserReadGuard user, UserRef<QuestState> questStateRef)
		{
			// Created before any early return, so the property exists even when no quest is
			// resolved; in that case its text is never set.
			GoToButtonText = new StringProperty();

			// Returning here leaves _requiredSot null and _questTargetType at its default value.
			if (questStateRef.IsNull)
				return;
			_questStateRef = questStateRef;

			var questState = _questStateRef.Get(user);
			var questInfo = user.Quests[questState.QuestId];
			// An unknown quest id leaves the target type at its default and the caption unset.
			if (questInfo == null)
				return;

			// The same required type is kept and later handed to the building, technology and
			// troops actions in ClickTransfer.
			_requiredSot = QuestsHelper.GetRequiredSot(user, questState);

			var missionType = QuestsUtils.GetQuestType(questState.Completions, questInfo);
			// The first argument is true only when the completion count and quest data classify
			// the mission as an Achievement.
			_questTargetType = QuestsUtils.GetQuestTarget(missionType == QuestsUtils.QuestType.Achievement, questState, _requiredSot);
			GoToButtonText.Set(QuestsUtils.GetGoToText(_questTargetType));
		}

		/// <summary>
		/// Fixed at construction, so ClickTransfer dispatches on the target computed then, even if
		/// the quest state has since changed.
		/// </summary>
		private readonly QuestsUtils.QuestTargetType _questTargetType;
		private readonly SceneObjectType _requiredSot;

		public readonly StringProperty GoToButtonText;

		/// <summary>
		/// Both numbered variants of each troop group map to the same tab, and an unlisted group
		/// keeps the Infantry default. A null type or missing TroopsInfo opens nothing.
		/// </summary>
		protected static void OpenUnitShop(SceneObjectType sot)
		{
			if (sot == null || sot.TroopsInfo == null)
				return;

			var tab = UnitShopBaseContext.Tab.Infantry;
			switch (sot.TroopsInfo.GroupId)
			{
				case TroopsGroupId.Infantry:
				case TroopsGroupId.Infantry2:
					tab = UnitShopBaseContext.Tab.Infantry;
					break;
				case TroopsGroupId.Aerospace:
				case TroopsGroupId.Aerospace2:
					tab = UnitShopBaseContext.Tab.Aerospace;
					break;
				case TroopsGroupId.Armoured:
				case TroopsGroupId.Armoured2:
					tab = UnitShopBaseContext.Tab.Armoured;
					break;
				case TroopsGroupId.Artillery:
				case TroopsGroupId.Artillery2:
					tab = UnitShopBaseContext.Tab.Artillery;
					break;
			}

			AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
		}

		/// <summary>
		/// Prefers the user's own scene object for the technology when the helper finds one, and
		/// otherwise builds the form state from the type alone. The state is built while the read
		/// guard is held, and the form opens after the guard is disposed.
		/// </summary>
		protected static void OpenRequiredTechnology(QuestState state, SceneObjectType sot)
		{
			if (state == null || sot == null)
				return;

			TechInfoContext.State techState;
			using (var user = AppModel.ReadUser())
			{
				var requiredTech = RequiredSceneObjectHelper.GetTechnologyQuestSceneObject(user, state);
				techState = (requiredTech != null)
					? new TechInfoContext.State(new UserRef<SceneObject>(user, requiredTech), false)
					: new TechInfoContext.State(user, sot, false);
			}
			AppViewModel.Forms.Open(FormType.TechInfoForm, techState);
		}

		/// <summary>
		/// Finds a building of the given type through the sector. Forms close and the view moves
		/// only when a building exists; otherwise the current form stays open and nothing happens.
		/// </summary>
		protected static void MoveToTargetBuilding(int buildingType)
		{
			long? targetBuildingId = null;
			using (var user = AppModel.ReadUser())
			{
				var targetBuilding = user.Sector.GetBuildingByType(buildingType, 0);
				if (targetBuilding != null)
					targetBuildingId = targetBuilding.Id;
			}
			if (targetBuildingId != null)
			{
				AppViewModel.Forms.Close();
				AppViewModel<MainSceneManager>.Impl.Context.Sector.MoveToBuilding((long)targetBuildingId);
			}
		}
		/// <summary>
		/// A completed quest leads to the military reports tab in mail; any other state opens the
		/// radar's raid locations tab.
		/// </summary>
		private static void RadarRaidLocationsAction(QuestState questState)
		{
			if (questState.StateId == QuestStateId.Completed)
				AppViewModel.Forms.Open(FormType.MailForm, new MailBaseContext.State(MailBaseContext.Tab.MilitaryReports));
			else
				AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.RaidLocations));
		}
		/// <summary>
		/// Forms are closed before the map opens.
		/// </summary>
		private static void OpenMapAction()
		{
			AppViewModel.Forms.Close();
			AppViewModel<MainSceneManager>.Impl.OpenMap();
		}
		/// <summary>
		/// Picks the first sector building whose local storage reports GetAny() of at least 1.
		/// Forms close either way, but the view moves only when such a building is found.
		/// </summary>
		private static void ResourceClickerAction()
		{
			SceneObject clickerPosition;
			using (var user = AppModel.ReadUser())
			{
				clickerPosition = user.Sector.Buildings.FirstOrDefault(b => b.BuildingInfo.LocalStorage != null && b.BuildingInfo.LocalStorage.GetAny() >= 1);
			}

			AppViewModel.Forms.Close();
			if (clickerPosition != null)
				AppViewModel<MainSceneManager>.Impl.Context.Sector.MoveToBuilding(clickerPosition.Id);
		}
		/// <summary>
		/// Opens a fixed tab directly, unlike the overload that derives the tab from a scene object
		/// type.
		/// </summary>
		private static void OpenUnitShop(UnitShopBaseContext.Tab tab)
		{
			AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(tab));
		}

		/// <summary>
		/// Empty here, like the hooks below, so their targets do nothing on click unless a subclass
		/// overrides them.
		/// </summary>
		protected virtual void DoTechQuestAction(QuestState questState, SceneObjectType soType)
		{
		}
		protected virtual void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
		{
		}
		protected virtual void DoBunkerUpgradeAction()
		{
		}
		protected virtual void DoAllianceCityAction()
		{
		}
		protected virtual void DoDragonAbilityAction(QuestState state)
		{
		}
		protected virtual void DoDragonBattleAction()
		{
		}
		protected virtual void DoDragonInfoAction()
		{
		}
		protected virtual void DoDynamicMineAction(QuestState state)
		{
		}
		/// <summary>
		/// Returning null makes OpenRequiredBuilding fall back to the building's own slot or the
		/// sector lookup.
		/// </summary>
		protected virtual int? GetTargetSlot(UserReadGuard user, int prototypeId, int sotId)
		{
			return null;
		}
		protected virtual void DoCaravansSentAction(long? allianceId)
		{
		}
		/// <summary>
		/// Slot precedence is: the subclass's GetTargetSlot, then the required building's SlotId
		/// when it is non-zero, then the sector's slot for the building type, then -1. For example,
		/// a null hook result, SlotId 0 and a sector answer of 12 end in MoveToSlot(12). The
		/// building type id is also stored as the recommended quest building.
		/// </summary>
		protected virtual void OpenRequiredBuilding(QuestState state, SceneObjectType sot)
		{
			if (state == null || sot == null)
				return;
			int? targetSlot;
			using (var user = AppModel.ReadUser())
			{
				targetSlot = GetTargetSlot(user, state.PrototypeId, sot.Id);
				var requiredBuilding = RequiredSceneObjectHelper.GetConstructionQuestSceneObject(user, state);
				QuestsUtils.RecommendedQuestBuildingTypeId = requiredBuilding.TypeId;
				if (!targetSlot.HasValue)
				{
					targetSlot = requiredBuilding.GraphicsInfo.SlotId != 0 ? requiredBuilding.GraphicsInfo.SlotId : user.Sector.GetTargetSlot(requiredBuilding.TypeId);
				}
				if (!targetSlot.HasValue)
					targetSlot = -1;
			}

			AppViewModel.Forms.Close();
			AppViewModel<MainSceneManager>.Impl.Context.Sector.MoveToSlot((int)targetSlot);
		}

		/// <summary>
		/// Does nothing when the form was built without a quest reference.
		/// </summary>
		public virtual void ClickTransfer()
		{
			if (_questStateRef.IsNull)
				return;

			// Cleared on every click, so only a path that sets it again, such as the Building
			// target, leaves a recommended building type behind.
			QuestsUtils.RecommendedQuestBuildingTypeId = null;

			QuestState questState;
			Quest questInfo;
			long? allianceId;
			// The alliance id, quest state and quest data are all read under one guard, so they
			// come from the same view of the user.
			using (var user = AppModel.ReadUser())
			{
				allianceId = user.Alliance.UserAllianceId;
				questState = _questStateRef.Get(user);
				questInfo = user.Quests[questState.QuestId];
			}

			// A quest that has gone missing ends the click with no form change, and
			// LastInitedQuestPrototype is left unchanged.
			if (questInfo == null)
				return;
			QuestsUtils.LastInitedQuestPrototype = questInfo.PrototypeId;

			switch (_questTargetType)
			{
				case QuestsUtils.QuestTargetType.OpenAllianceCity:
					AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, null);
					break;
				// Same form as OpenAllianceCity, but it opens on the Units tab.
				case QuestsUtils.QuestTargetType.SendAllianceCityReinforcement:
					AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, new AllianceCityInfoContext.State(AllianceCityInfoContext.Tab.Units));
					break;
				case QuestsUtils.QuestTargetType.Building:
					OpenRequiredBuilding(questState, _requiredSot);
					break;
				case QuestsUtils.QuestTargetType.Technology:
					DoTechQuestAction(questState, _requiredSot);
					break;
				case QuestsUtils.QuestTargetType.SimpleTroop:
					DoTroopsQuestAction(questState, _requiredSot);
					break;
				case QuestsUtils.QuestTargetType.BunkerSendTroops:
					MoveToTargetBuilding(BuildingTypeId.BuildingIdBunker);
					break;
				case QuestsUtils.QuestTargetType.UpgradeKeep:
					MoveToTargetBuilding(BuildingTypeId.BuildingIdCommandCenter);
					break;
				case QuestsUtils.QuestTargetType.BunkerUpgrade:
					DoBunkerUpgradeAction();
					break;
				case QuestsUtils.QuestTargetType.RadarMines:
					AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.Locations));
					break;
				case QuestsUtils.QuestTargetType.RadarRaidLocations:
					RadarRaidLocationsAction(questState);
					break;
				case QuestsUtils.QuestTargetType.Hospital:
					MoveToTargetBuilding(BuildingTypeId.BuildingIdHospital);
					break;
				case QuestsUtils.QuestTargetType.Ratings:
					AppViewModel.Forms.Open(FormType.RatingsForm, null);
					break;
				// These targets have no destination of their own, so the click only closes the
				// open forms.
				case QuestsUtils.QuestTargetType.BlackMarket:
				case QuestsUtils.QuestTargetType.Help:
				case QuestsUtils.QuestTargetType.Mail:
				case QuestsUtils.QuestTargetType.UserProfile:
				case QuestsUtils.QuestTargetType.Embassy:
				case QuestsUtils.QuestTargetType.SendResources:
				case QuestsUtils.QuestTargetType.HeroInventory:
				case QuestsUtils.QuestTargetType.ChangeHero:
				case QuestsUtils.QuestTargetType.None:
					AppViewModel.Forms.Close();
					break;
				case QuestsUtils.QuestTargetType.UnitShopInfantry:
					OpenUnitShop(UnitShopBaseContext.Tab.Infantry);
					break;
				case QuestsUtils.QuestTargetType.UnitShopAeroSpace:
					OpenUnitShop(UnitShopBaseContext.Tab.Aerospace);
					break;
				case QuestsUtils.QuestTargetType.UnitShopArmored:
					OpenUnitShop(UnitShopBaseContext.Tab.Armoured);
					break;
				case QuestsUtils.QuestTargetType.UnitShopArtillery:
					OpenUnitShop(UnitShopBaseContext.Tab.Artillery);
					break;
				case QuestsUtils.QuestTargetType.ScientificCenter:
					AppViewModel.Forms.Open(FormType.ScientificCenterForm, new ScientificCenterContext.State {TabToOpen = ScientificCenterContext.Tab.TechTree1});
					break;
				case QuestsUtils.QuestTargetType.Map:
					OpenMapAction();
					break;
				case QuestsUtils.QuestTargetType.ResourceClicker:
					ResourceClickerAction();
					break;
				case QuestsUtils.QuestTargetType.TutorialQuests:
					AppViewModel.Forms.Open(FormType.QuestsForm, new QuestsContext.State {RememberScrollPosition = false});
					break;
				case QuestsUtils.QuestTargetType.Profile:
					AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State {TabToOpen = SettingsContext.Tab.Profile});
					break;
				case QuestsUtils.QuestTargetType.CreateAlliance:
					AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State {TabToOpen = EmbassyContext.Tab.CreateAlliance});
					break;
				case QuestsUtils.QuestTargetType.ViralityForm:
					AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State(ViralityContext.Tab.ViralityInfo));
					break;
				case QuestsUtils.QuestTargetType.ActivateGem:
					AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State {TabToOpen = GemsFormContext.Tab.Activation});
					break;
				case QuestsUtils.QuestTargetType.CraftGem:
					AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State {TabToOpen = GemsFormContext.Tab.Crafting});
					break;
				case QuestsUtils.QuestTargetType.DragonAbilityInfo:
					DoDragonAbilityAction(questState);
					break;
				case QuestsUtils.QuestTargetType.DragonBattle:
					DoDragonBattleAction();
					break;
				case QuestsUtils.QuestTargetType.DragonInfo:
					DoDragonInfoAction();
					break;
				// The hook runs first, then forms are closed no matter what the hook did.
				case QuestsUtils.QuestTargetType.AllianceCityMap:
					DoAllianceCityAction();
					AppViewModel.Forms.Close();
					break;
				case QuestsUtils.QuestTargetType.DynamicMine:
					DoDynamicMineAction(questState);
					break;
				case QuestsUtils.QuestTargetType.PersonalDailyQuests:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State {Type = DailyQuestKind.Daily});
					break;
				case QuestsUtils.QuestTargetType.AllianceDailyQuests:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State {Type = DailyQuestKind.Alliance});
					break;
				case QuestsUtils.QuestTargetType.VipDailyQuests:
					AppViewModel.Forms.Open(FormType.DailyQuestsForm, new DailyQuestsContext.State {Type = DailyQuestKind.Vip});
					break;
				// Passes the alliance id read under the guard; it is a nullable value, so the hook
				// receives it as read.
				case QuestsUtils.QuestTargetType.CaravansSent:
					DoCaravansSentAction(allianceId);
					break;
				// Any target type not listed above also just closes the forms.
				default:
					AppViewModel.Forms.Close();
					break;
			}
		}
	}
}
