/*
 * Picks where the player is sent when acting on a quest, one override per quest kind. Each
 * override briefly takes a read guard from AppModel.ReadUser to look up the quest's completion
 * condition, releases it, and then either closes forms and moves the map to a building, opens a
 * form with preset state, or hands off to the base class's OpenRequiredTechnology. Tech and
 * dragon-ability actions write the chosen id into the static QuestsUtils.QuestTechTypeId, which
 * stays set after the method returns.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    #region using

    using Assets.Core.Model;
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
    using Assets.Core.Model.Gameplay.Common.SceneObjects;
    using Assets.Core.Model.Gameplay.Quests.Completions;
    using Assets.Core.Model.Gameplay.Quests.Data;
    using Assets.Core.Model.Gameplay.Static;
    using Assets.Core.Model.Gameplay.Troops;
    using Assets.Core.ViewModel;
    using Assets.Core.ViewModel.Common.Navigation;
    using Assets.Mobile.ViewModel.Base.Controls;
    using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
    using Assets.Mobile.ViewModel.Base.Forms.Bunker;
    using Assets.Mobile.ViewModel.Base.Forms.Dragon;
    using Assets.Mobile.ViewModel.Base.Forms.Radar;
    using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
    using Assets.Mobile.ViewModel.Base.Managers;
    using System;
    using System.Linq;

    #endregion using

    public class QuestTransferContext : QuestTransferBaseContext
    {
        #region Enums

        /// <summary>
        /// Quest prototype ids that GetTargetSlot recognises; both the plain and promo ids of the
        /// turret and immortals quests are listed so they resolve to the same slot.
        /// </summary>
        private enum BuildQuestPrototypes
        {
            BuildWareHouse = 200105,
            BuildBank = 200106,
            BuildBarraks = 200108,
            BuildWareHouses = 200126,
            BuildBanks = 200125,
            BuyTurret = 200162,
            BuyTurretPromo = 70760,
            BuyImmortals = 200163,
            BuyImmortalsPromo = 70631,
        }

        /// <summary>
        /// Slot numbers passed to QuestsUtils.SetSlotForWizard, paired with BuildQuestPrototypes
        /// inside GetTargetSlot.
        /// </summary>
        private enum BuildingTargetSlots
        {
            FirstBank = 121,
            FirstWarehouse = 120,
            Barraks = 109,
            SecondBank = 108,
            SecondWarehouse = 118,
            Turret = 1003,
            Immortals = 2004,
        }

        #endregion Enums

        #region Fields

        /// <summary>
        /// Technologies whose level-1 quests send the player to the research center instead of
        /// opening the required-technology form.
        /// </summary>
        private readonly TechnologyTypeId[] _techTypeIdsNoTransfer =
        {
            TechnologyTypeId.Barracks,
            TechnologyTypeId.CyberDog,
            TechnologyTypeId.TradeGate,
            TechnologyTypeId.EmbrasureSystems
        };

        /// <summary>
        /// Troop types whose single-unit quests only close the open forms.
        /// </summary>
        private readonly TroopsTypeId[] _troopsTypeIdsNoTransfer =
        {
            TroopsTypeId.InfantryUnit1,
            TroopsTypeId.InfantryUnit2
        };

        #endregion Fields

        #region Constructor

        public QuestTransferContext(UserReadGuard user, UserRef<QuestState> state)
            : base(user, state) { }

        #endregion Constructor

        #region Methods

        protected override void DoTechQuestAction(QuestState questState, SceneObjectType soType)
        {
            // Stays -1 when no technology completion is found, so the level-1 test below fails.
            int td = -1;

            QuestCompletionByTechnology completionByTechnology;
            QuestCompletionByDrawingOrTechnology drawingOrTechnology;
            using (var user = AppModel.ReadUser())
            {
                completionByTechnology = user.Quests.GetCompletionByTechnology(questState);
                drawingOrTechnology = user.Quests.GetCompletionByDrawingOrTechnology(questState);
            }

            if (completionByTechnology != null)
            {
                // Takes the level from the completion, so the no-transfer list applies only when
                // that level is 1.
                td = completionByTechnology.Level;
                QuestsUtils.QuestTechTypeId = completionByTechnology.SotId;
            }
            else if (drawingOrTechnology != null)
            {
                // A drawing completion is treated as level 1, and on its own it always leads to
                // the research center branch.
                td = 1;
                QuestsUtils.QuestTechTypeId = StaticData.GetTechnologyId(drawingOrTechnology.DrawingId);
            }
            // If neither completion is found, QuestTechTypeId keeps whatever value it already
            // held, so this test can pass on an earlier quest's id. Example: Barracks at level 1
            // goes to the research center, while Barracks at level 2 reaches
            // OpenRequiredTechnology.
            if (QuestsUtils.QuestTechTypeId.HasValue &&
                ((td == 1 && (_techTypeIdsNoTransfer.Contains((TechnologyTypeId) QuestsUtils.QuestTechTypeId.Value)) ||
                 drawingOrTechnology != null)))
            {
                AppViewModel.Forms.Close();

                SceneObject building;
                using (var user = AppModel.ReadUser())
                {
                    // When no research center is found, the forms are already closed, so the
                    // player is left on the main scene without a camera move.
                    building = user.Sector.GetBuildingByType(SceneObjectTypeId.ResearchCenter, 0);
                }
                if (building != null)
                {
                    AppViewModel<MainSceneManager>.Impl.Context.Sector.MoveToBuilding(building.Id);
                }
                return;
            }

            OpenRequiredTechnology(questState, soType);
        }

        protected override void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
        {
            QuestCompletionByTroops completionByTroops;
            using (var user = AppModel.ReadUser())
            {
                completionByTroops = user.Quests.GetCompletionByTroops(questState);
            }

            if (completionByTroops == null) return;

            // One flag picks both the no-transfer check and the unit source below.
            var isRequiresOne = completionByTroops.CountRequired == 1L;
            // Single-unit quests for the listed infantry types only close the forms, and they do
            // so before the null check on soType.
            if (isRequiresOne && _troopsTypeIdsNoTransfer.Contains(completionByTroops.TroopsTypeId))
            {
                AppViewModel.Forms.Close();
                return;
            }

            if (soType == null) return;

            // A required count of 1 opens the unit as a production unit; any other count opens it
            // with the artefact forge as source.
            var source = isRequiresOne ? UnitInfoContext.UnitSource.Production : UnitInfoContext.UnitSource.ArtefactForge;

            // Units with support parameters always open with the black market as source, whatever
            // the required count.
            var sotState = soType.TroopsInfo.SupportParameters != null
                ? new UnitInfoContext.State(soType, UnitInfoContext.UnitSource.BlackMarket, null, TroopsOwnerType.Own, default(UserRef<Core.Model.Gameplay.Locations.Location>))
                : new UnitInfoContext.State(soType, source, null, TroopsOwnerType.Own, default(UserRef<Core.Model.Gameplay.Locations.Location>));

            AppViewModel.Forms.OpenSync(FormType.UnitInfoForm, sotState);
        }

        protected override void DoBunkerUpgradeAction()
        {
            AppViewModel.Forms.Open(FormType.BunkerForm, new BunkerContext.State{TabToOpen = BunkerContext.Tab.BuildingInfo});
        }

        protected override void DoAllianceCityAction()
        {
            AppViewModel.Forms.Close();
            AppViewModel<MainSceneManager>.Impl.OpenMap(BaseGlobalMapContext.AllianceCityStates.Build);
        }

        protected override void DoDragonAbilityAction(QuestState state)
        {
            // Both a null state and a missing ability completion end the method without changing
            // QuestTechTypeId.
            if (state == null) return;

            QuestCompletionByAbility completionByAbility;
            using (var user = AppModel.ReadUser())
            {
                completionByAbility = user.Quests.GetCompletionByAbility(state);
            }

            if (completionByAbility == null) return;

            QuestsUtils.QuestTechTypeId = completionByAbility.AbilityId;

            // Prototype 6003 moves the map to the dragon building; every other ability quest opens
            // the ability info form for that ability.
            if (state.PrototypeId == 6003 || state.PrototypeId == 6003)
            {
                MoveToTargetBuilding(SceneObjectTypeId.Dragon);
            }
            else
            {
                AppViewModel.Forms.Open(FormType.DragonAbilityInfoForm,
                    new DragonAbilityInfoContext.State {TypeId = completionByAbility.AbilityId});
            }
        }

        protected override void DoDragonBattleAction()
        {
            AppViewModel.Forms.Open(FormType.DragonInfoForm,
                    new DragonInfoContext.State { TabToOpen = DragonInfoContext.Tab.Battle });
        }

        protected override void DoDragonInfoAction()
        {
            AppViewModel.Forms.Open(FormType.DragonInfoForm, null);
        }

        protected override int? GetTargetSlot(UserReadGuard user, int prototypeId, int sotId)
        {
            // Casting an int that matches no member still succeeds in C#, so unknown prototypes
            // fall through to the null return.
            var prototype = (BuildQuestPrototypes) prototypeId;

            switch (prototype)
            {
                case BuildQuestPrototypes.BuildBank:
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.FirstBank, sotId);

                case BuildQuestPrototypes.BuildWareHouse:
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.FirstWarehouse, sotId);

                case BuildQuestPrototypes.BuildBarraks:
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.Barraks, sotId);

                case BuildQuestPrototypes.BuildWareHouses:
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.SecondWarehouse, sotId);

                case BuildQuestPrototypes.BuildBanks:
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.SecondBank, sotId);

                case BuildQuestPrototypes.BuyTurretPromo:
                case BuildQuestPrototypes.BuyTurret:
                    // Plain and promo turret quests resolve to the same slot, and so do the two
                    // immortals quests below.
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.Turret, sotId);

                case BuildQuestPrototypes.BuyImmortals:
                case BuildQuestPrototypes.BuyImmortalsPromo:
                    return QuestsUtils.SetSlotForWizard(user, (int)BuildingTargetSlots.Immortals, sotId);
            }

            return null;
        }

        protected override void DoDynamicMineAction(QuestState state)
        {
            AppViewModel.Forms.Open(FormType.RadarForm, new RadarContext.State(RadarContext.Tab.DynamicMines));
        }

        #endregion Methods
    }
}
