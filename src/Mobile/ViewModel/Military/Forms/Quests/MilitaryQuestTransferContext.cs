/*
 * Routes a quest's transfer click to the place where the quest can be done. ClickTransfer first
 * tries CheckForSpecificTransfer, which reads the current quest state and opens a fixed form for a
 * listed set of prototype ids. Only when that returns false does control go to the base class
 * routing. The protected overrides supply this variant's behavior for technology, troops, bunker,
 * alliance city, dragon, dynamic mine and caravan quests, and GetTargetSlot picks a build slot.
 * Several handlers hand an id to the next screen through static fields on QuestsUtils, so those
 * must be set before the form or building is opened.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Bunker;
using Assets.Mobile.ViewModel.Base.Forms.Dragon;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Gems;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using Assets.Mobile.ViewModel.Base.Forms.Settings;
using Assets.Mobile.ViewModel.Base.Forms.UnitShop;
using Assets.Mobile.ViewModel.Base.Forms.UserInfo;
using Assets.Mobile.ViewModel.Base.Forms.Virality;
using Assets.Mobile.ViewModel.Base.Forms.BuildingInfo;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Forms.AllianceMembers;

namespace Assets.Mobile.ViewModel.Military.Forms.Quests
{
    public class MilitaryQuestTransferContext : QuestTransferBaseContext
    {
        /// <summary>
        /// Build quest prototype ids that GetTargetSlot recognises; any prototype id not listed
        /// here falls to its default branch and gets no slot (null).
        /// </summary>
        private enum BuildQuestPrototypes
        {
            ResourceDepot1 = 200104,
            ResourceDepot2 = 200156,
            ResourceDepot3 = 200181,
            ColdStorageDepot1 = 200150,
            ColdStorageDepot2 = 200157,
            ColdStorageDepot3 = 200182,
            Hospital3 = 200169,
            Hospital5 = 200183,
            Helipad = 70752,
            Hangar = 200261,
            HidraulicsBay = 200259,
            ArmorDepot = 200260,
            Turret = 200164,
            Robot = 200163
        }

        /// <summary>
        /// Candidate slot ids per building kind, tried by GetSlot in list order; for example
        /// ResourceDepotSlots tries 123, then 122, then 120. No list contains 0, which GetSlot
        /// relies on as its "no free slot" value.
        /// </summary>
        private struct BuildingTargetSlots
        {
            public static readonly List<int> ResourceDepotSlots = new List<int> { 123, 122, 120 };
            public static readonly List<int> ColdStorageSlots = new List<int> { 106, 129, 102 };
            public static readonly List<int> HospitalSlots = new List<int> { 109, 40, 124, 39, 41 };
            public static readonly List<int> HelipadSlots = new List<int> { 126 };
            public static readonly List<int> HangarSlots = new List<int> { 105 };
            public static readonly List<int> HidraulicsBaySlots = new List<int> { 125 };
            public static readonly List<int> ArmorDepotSlots = new List<int> { 108 };
            public static readonly List<int> TurretSlots = new List<int> { 1005 };
            public static readonly List<int> RobotSlots = new List<int> { 2010 };
        }

        /// <summary>
        /// Квесты, для выполнения которых нужен переход на отдельную форму/в отдельное место
        /// </summary>
        private enum QuestsWithSpecificTransfer
        {
            ChooseCharacter = 200105,
            EquipHero = 200110,
            ReviveTroops = 70757,
            OpenGemChest = 220000,
            FuseGems = 220001,
            BuildHQ = 70712,
            SendResourcesToAlly = 215003,
            HirePegasus = 70720,
            HireInferno = 70721,
            HireHero = 70722,
            HireFallen = 70723,
            HireReaper = 70745,
            HireArchangel = 70748,
            HireGydra = 70746,
            HireElephant = 70747,
            HireNait = 70749,
            UpgradeCatapultToLevel2 = 70780,
            UpgradeCatapultToLevel3 = 70782,
            UpgradeCatapultToLevel4 = 70784,
            UpgradeWallsToLevel2 = 70792,
            UpgradeWallsToLevel3 = 70793,
            UpgradeWallsToLevel4 = 70794,
            CreateClan = 70758,
            EnterToClan = 200122,
            PowderArtefact = 216002,
            UpgradeArtefact = 216003,
            GetRewardByFriend = 70756,
            IviteFriend = 70502,
            ConnectToFb = 215001,
            CreateBraredexID = 215000,
            HireDarkKnightRobot = 70632,
            HireGiantRobot = 70633,
            HireCrusadersRobot = 70634,
            HireGydraRobot = 70635,
            HireRedDragonRobot = 70636
        }

        /// <summary>
        /// questStateRef is kept by the base class and read back as _questStateRef in
        /// CheckForSpecificTransfer.
        /// </summary>
        public MilitaryQuestTransferContext(UserReadGuard user, UserRef<QuestState> questStateRef) : base(user, questStateRef)
        {
        }

        /// <summary>
        /// A true result means a form was already opened, so base routing is skipped and the
        /// recommended building type is cleared. On the false path the base class decides and
        /// RecommendedQuestBuildingTypeId is left as is.
        /// </summary>
        public override void ClickTransfer()
        {
            if (!CheckForSpecificTransfer())
                base.ClickTransfer();
            else
            {
                QuestsUtils.RecommendedQuestBuildingTypeId = null;
            }
        }

        /// <summary>
        /// When the quest has no technology completion, QuestTechTypeId is not reset and keeps
        /// whatever value it held before OpenRequiredTechnology runs.
        /// </summary>
        protected override void DoTechQuestAction(QuestState questState, SceneObjectType soType)
        {
            QuestCompletionByTechnology completion;
            // The read guard covers only this lookup and is disposed before any form is closed or
            // opened.
            using (var user = AppModel.ReadUser())
                completion = user.Quests.GetCompletionByTechnology(questState);
            if (completion != null)
                QuestsUtils.QuestTechTypeId = completion.SotId;
            AppViewModel.Forms.Close();
            OpenRequiredTechnology(questState, soType);
        }

        /// <summary>
        /// Returns without navigating if soType is null or the quest has no troops completion.
        /// Troops with SupportParameters go to the black market strategy troops category; all
        /// others go to the unit shop tab for their group.
        /// </summary>
        protected override void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
        {
            if (soType == null)
                return;
            QuestCompletionByTroops completion;
            using (var user = AppModel.ReadUser())
                completion = user.Quests.GetCompletionByTroops(questState);
            if (completion == null)
                return;
            if (soType.TroopsInfo.SupportParameters == null)
            {
                // Infantry is the fallback, so any GroupId other than Armoured, Artillery or
                // Aerospace opens the Infantry tab.
                UnitShopBaseContext.Tab groupType = UnitShopBaseContext.Tab.Infantry;
                switch (soType.TroopsInfo.GroupId)
                {
                    case TroopsGroupId.Armoured:
                        groupType = UnitShopBaseContext.Tab.Armoured;
                        break;
                    case TroopsGroupId.Artillery:
                        groupType = UnitShopBaseContext.Tab.Artillery;
                        break;
                    case TroopsGroupId.Aerospace:
                        groupType = UnitShopBaseContext.Tab.Aerospace;
                        break;
                }
                AppViewModel.Forms.Close();
                AppViewModel.Forms.Open(FormType.UnitShopForm, new UnitShopBaseContext.State(groupType));
            }
            else
            {
                AppViewModel.Forms.Close();
                AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.StrategyTroops));
            }
        }

        /// <summary>
        /// Unlike the troops and alliance city handlers, this opens the bunker's building info tab
        /// without closing the current form first.
        /// </summary>
        protected override void DoBunkerUpgradeAction()
        {
            AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State
            {
                TabToOpen = BunkerContext.Tab.BuildingInfo
            });
        }

        /// <summary>
        /// Closes the open form, then switches the main scene to the global map in the alliance
        /// city build state.
        /// </summary>
        protected override void DoAllianceCityAction()
        {
            AppViewModel.Forms.Close();
            AppViewModel<MainSceneManager>.Impl.OpenMap(Assets.Mobile.ViewModel.Base.Controls.MainScene.Map.BaseGlobalMapContext.AllianceCityStates.Build);
        }

        /// <summary>
        /// Does nothing on a null state or a missing ability completion. Otherwise the ability id
        /// is stored in QuestTechTypeId before either branch, so both the dragon building and the
        /// info form can read it.
        /// </summary>
        protected override void DoDragonAbilityAction(QuestState state)
        {
            if (state == null)
                return;
            QuestCompletionByAbility completion;
            using (var user = AppModel.ReadUser())
                completion = user.Quests.GetCompletionByAbility(state);
            if (completion == null)
                return;
            QuestsUtils.QuestTechTypeId = completion.AbilityId;
            // Dragon ability quests go to the dragon building, not to the ability info form.
            if (state.PrototypeId == FluentQuestId.ImproveDragonAbility || state.PrototypeId == FluentQuestId.ImproveDragonAbility2)
                MoveToTargetBuilding(BuildingTypeId.BuildingIdDragon);
            else
            {
                // Every other ability quest opens the info form for that ability id directly.
                AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm, new DragonAbilityInfoContext.State
                {
                    TypeId = completion.AbilityId
                });
            }
        }

        /// <summary>
        /// Opens the dragon info form on its battle tab; DoDragonInfoAction below opens the same
        /// form with a null state.
        /// </summary>
        protected override void DoDragonBattleAction()
        {
            AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State
            {
                TabToOpen = DragonInfoContext.Tab.Battle
            });
        }

        protected override void DoDragonInfoAction()
        {
            AppViewModel.Forms.Open(FormType.DragonInfoForm, null);
        }

        /// <summary>
        /// Always opens the radar on its dynamic mines tab; the quest state passed in is not read.
        /// </summary>
        protected override void DoDynamicMineAction(QuestState state)
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
        }

        /// <summary>
        /// With an alliance id, opens that alliance's member list. With null, opens the embassy
        /// form with no state.
        /// </summary>
        protected override void DoCaravansSentAction(long? allianceId)
        {
            if (allianceId != null)
                AppViewModel.Forms.Open(FormType.AllianceMembersForm, new MilitaryClanMembersFormContext.State
                {
                    AllianceId = allianceId
                });
            else
                AppViewModel.Forms.Open(FormType.EmbassyForm, null);
        }

        /// <summary>
        /// Several prototypes share one slot list; for example ResourceDepot1, 2 and 3 (200104,
        /// 200156, 200181) all search ResourceDepotSlots. The int is cast to the enum, so an id
        /// with no matching member reaches default and returns null.
        /// </summary>
        protected override int? GetTargetSlot(UserReadGuard user, int prototypeId, int sotId)
        {
            switch ((BuildQuestPrototypes)prototypeId)
            {
                case BuildQuestPrototypes.ResourceDepot1:
                case BuildQuestPrototypes.ResourceDepot2:
                case BuildQuestPrototypes.ResourceDepot3:
                    return GetSlot(user, BuildingTargetSlots.ResourceDepotSlots, sotId);
                case BuildQuestPrototypes.ColdStorageDepot1:
                case BuildQuestPrototypes.ColdStorageDepot2:
                case BuildQuestPrototypes.ColdStorageDepot3:
                    return GetSlot(user, BuildingTargetSlots.ColdStorageSlots, sotId);
                case BuildQuestPrototypes.Hospital3:
                case BuildQuestPrototypes.Hospital5:
                    return GetSlot(user, BuildingTargetSlots.HospitalSlots, sotId);
                case BuildQuestPrototypes.Helipad:
                    return GetSlot(user, BuildingTargetSlots.HelipadSlots, sotId);
                case BuildQuestPrototypes.Hangar:
                    return GetSlot(user, BuildingTargetSlots.HangarSlots, sotId);
                case BuildQuestPrototypes.HidraulicsBay:
                    return GetSlot(user, BuildingTargetSlots.HidraulicsBaySlots, sotId);
                case BuildQuestPrototypes.ArmorDepot:
                    return GetSlot(user, BuildingTargetSlots.ArmorDepotSlots, sotId);
                case BuildQuestPrototypes.Turret:
                    return GetSlot(user, BuildingTargetSlots.TurretSlots, sotId);
                case BuildQuestPrototypes.Robot:
                    return GetSlot(user, BuildingTargetSlots.RobotSlots, sotId);
                default:
                    return null;
            }
        }

        /// <summary>
        /// FirstOrDefault returns 0 when every listed slot holds a building, and 0 is treated as
        /// "none free", so the sector's own target slot for sotId is used instead. Example: 123
        /// occupied and 122 empty gives 122; all of 123, 122 and 120 occupied gives
        /// user.Sector.GetTargetSlot(sotId).
        /// </summary>
        private int? GetSlot(UserReadGuard user, IEnumerable<int> slots, int sotId)
        {
            int freeSlot = slots.FirstOrDefault(s => user.Sector.GetBuildingOnSlot(s) == null);
            return freeSlot == default(int) ? user.Sector.GetTargetSlot(sotId) : freeSlot;
        }

        /// <summary>
        /// Returns true only after it has opened a form itself, and false to hand the click to base
        /// routing. None of these branches closes the current form first. The quest state is read
        /// under a short read guard, and the guard is released before any form opens.
        /// </summary>
        private bool CheckForSpecificTransfer()
        {
            QuestState state;
            using (var user = AppModel.ReadUser())
                state = _questStateRef.Get(user);

            // Example: prototype 70745 matches HireReaper and opens the black market on strategy
            // troops; an id missing from the enum reaches default and returns false.
            switch ((QuestsWithSpecificTransfer)state.PrototypeId)
            {
                case QuestsWithSpecificTransfer.HireReaper:
                case QuestsWithSpecificTransfer.HireArchangel:
                case QuestsWithSpecificTransfer.HireGydra:
                case QuestsWithSpecificTransfer.HireElephant:
                case QuestsWithSpecificTransfer.HireNait:
                case QuestsWithSpecificTransfer.HirePegasus:
                case QuestsWithSpecificTransfer.HireInferno:
                case QuestsWithSpecificTransfer.HireHero:
                case QuestsWithSpecificTransfer.HireFallen:
                    AppViewModel.Forms.Open(FormType.BlackMarketForm, new BlackMarketBaseContext.State(Categories.StrategyTroops));
                    return true;
                case QuestsWithSpecificTransfer.ReviveTroops:
                    // The hospital is looked up and wrapped in a UserRef while the guard is held;
                    // only the reference is passed to the form after the guard is disposed.
                    UserRef<SceneObject> hospital;
                    using (var user = AppModel.ReadUser())
                        hospital = UserRef.Make<SceneObject>(user, user.Sector.GetBuilding(152));
                    AppViewModel.Forms.Open(FormType.HospitalForm, new HospitalFormContext.State { Building = hospital });
                    return true;
                case QuestsWithSpecificTransfer.CreateClan:
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(EmbassyContext.Tab.CreateAlliance));
                    return true;
                case QuestsWithSpecificTransfer.SendResourcesToAlly:
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(EmbassyContext.Tab.AllianceInfo));
                    return true;
                // Robot hire quests are listed but return false, so base routing handles them.
                case QuestsWithSpecificTransfer.HireDarkKnightRobot:
                case QuestsWithSpecificTransfer.HireGiantRobot:
                case QuestsWithSpecificTransfer.HireCrusadersRobot:
                case QuestsWithSpecificTransfer.HireGydraRobot:
                case QuestsWithSpecificTransfer.HireRedDragonRobot:
                    return false;
                // Friend reward, social connect and invite quests all open the virality form with
                // a new default state.
                case QuestsWithSpecificTransfer.GetRewardByFriend:
                    AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State());
                    return true;
                case QuestsWithSpecificTransfer.ConnectToFb:
                    AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State());
                    return true;
                // Opens the settings form directly on the profile tab.
                case QuestsWithSpecificTransfer.CreateBraredexID:
                    AppViewModel.Forms.Open(FormType.SettingsForm, new SettingsContext.State { TabToOpen = SettingsContext.Tab.Profile });
                    return true;
                case QuestsWithSpecificTransfer.OpenGemChest:
                    AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Activation });
                    return true;
                case QuestsWithSpecificTransfer.FuseGems:
                    AppViewModel.Forms.Open(FormType.GemsForm, new GemsFormContext.State { TabToOpen = GemsFormContext.Tab.Crafting });
                    return true;
                // Catapult upgrade quests also return false and fall through to base routing.
                case QuestsWithSpecificTransfer.UpgradeCatapultToLevel2:
                case QuestsWithSpecificTransfer.UpgradeCatapultToLevel3:
                case QuestsWithSpecificTransfer.UpgradeCatapultToLevel4:
                    return false;
                case QuestsWithSpecificTransfer.UpgradeWallsToLevel2:
                case QuestsWithSpecificTransfer.UpgradeWallsToLevel3:
                case QuestsWithSpecificTransfer.UpgradeWallsToLevel4:
                    // For the three wall upgrade quests, the building on slot 4000 is wrapped
                    // under the guard and opened in the building info form.
                    UserRef<SceneObject> building;
                    using (var user = AppModel.ReadUser())
                    {
                        building = UserRef.Make<SceneObject>(user, user.Sector.GetBuildingOnSlot(4000));
                    }
                    AppViewModel.Forms.Open(FormType.BuildingInfoForm, new BuildingInfoContext.State(building));
                    return true;
                // Both artefact quests, and the equip hero quest below, open the current user's
                // inventory tab.
                case QuestsWithSpecificTransfer.PowderArtefact:
                    AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new UserInfoBaseContext.State(UserInfoBaseContext.Tab.Inventory));
                    return true;
                case QuestsWithSpecificTransfer.UpgradeArtefact:
                    AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new UserInfoBaseContext.State(UserInfoBaseContext.Tab.Inventory));
                    return true;
                case QuestsWithSpecificTransfer.ChooseCharacter:
                    AppViewModel.Forms.Open(FormType.ChooseCharacterForm, null);
                    return true;
                case QuestsWithSpecificTransfer.EquipHero:
                    AppViewModel.Forms.Open(FormType.CurrentUserInfoForm, new UserInfoBaseContext.State(UserInfoBaseContext.Tab.Inventory));
                    return true;
                // BuildHQ opens the same embassy alliance info tab as SendResourcesToAlly.
                case QuestsWithSpecificTransfer.BuildHQ:
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(EmbassyContext.Tab.AllianceInfo));
                    return true;
                case QuestsWithSpecificTransfer.EnterToClan:
                    AppViewModel.Forms.Open(FormType.EmbassyForm, new EmbassyContext.State(EmbassyContext.Tab.Alliances));
                    return true;
                case QuestsWithSpecificTransfer.IviteFriend:
                    AppViewModel.Forms.Open(FormType.ViralityForm, new ViralityContext.State());
                    return true;
                // Any prototype not handled above goes to base routing.
                default:
                    return false;
            }
        }
    }
}
