/*
 * Decides where a quest's action button takes the player on this side of the game: to a technology
 * screen, to the unit shop, to a target building slot, or nowhere, in which case the open form
 * closes. The tech and troop handlers read the quest's completion data inside a short read-guard
 * block, then check it against fixed exclusion lists before navigating. The tech handler stores
 * the resolved technology id in QuestsUtils.QuestTechTypeId and reads it back for its own check.
 * GetTargetSlot turns quest prototype ids into fixed sector slot numbers.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Forms.Questinfo
{
    public class NordsQuestTransferContext : QuestTransferBaseContext
    {        
        public NordsQuestTransferContext(UserReadGuard user, UserRef<QuestState> state) : base(user, state)
        {
        }

        /// <summary>
        /// Technologies whose level-1 quests close the form instead of opening the technology
        /// screen.
        /// </summary>
        readonly TechnologyTypeId[] _techTypeIdsNoTransfer = new[]
        {
            TechnologyTypeId.Barracks,
            TechnologyTypeId.CyberDog,
            TechnologyTypeId.TradeGate,
            TechnologyTypeId.EmbrasureSystems,
            TechnologyTypeId.Airbase
        };

        /// <summary>
        /// Troop types whose single-unit quests close the form instead of opening the unit shop.
        /// </summary>
        readonly TroopsTypeId[] _troopsTypeIdsNoTransfer = new[]
        {
            TroopsTypeId.InfantryUnit1,
            TroopsTypeId.InfantryUnit2,
            TroopsTypeId.AirUnit1
        };

        /// <summary>
        /// A completion by technology wins over one by drawing or technology. The drawing case
        /// always counts as level 1 and maps the drawing to its technology through StaticData.
        /// </summary>
        protected override void DoTechQuestAction(QuestState questState, SceneObjectType soType)
        {
            QuestCompletionByTechnology byTech;
            QuestCompletionByDrawingOrTechnology byTechAndDrawing;
            // The guard is disposed before any navigation, so forms are not opened while the user
            // read is held.
            using (var user = AppModel.ReadUser())
            {
                byTech = user.Quests.GetCompletionByTechnology(questState);
                byTechAndDrawing = user.Quests.GetCompletionByDrawingOrTechnology(questState);
            }

            // Stays -1 when neither completion exists, which skips the exclusion check and falls
            // through to OpenRequiredTechnology.
            int level = -1;
            if (byTech != null)
            {
                level = byTech.Level;
                QuestsUtils.QuestTechTypeId = byTech.SotId;
            }            
            else if (byTechAndDrawing != null)
            {
                level = 1;
                QuestsUtils.QuestTechTypeId = StaticData.GetTechnologyId(byTechAndDrawing.DrawingId);
            }

            if (QuestsUtils.QuestTechTypeId != null && level == 1)
            {
                // A level-1 Barracks quest closes the form, but a level-2 Barracks quest opens the
                // required technology.
                if (_techTypeIdsNoTransfer.Contains((TechnologyTypeId) QuestsUtils.QuestTechTypeId.Value))
                {
                    AppViewModel.Forms.Close();
                    return;
                }
            }

            OpenRequiredTechnology(questState, soType);
        }

        protected override void DoTroopsQuestAction(QuestState questState, SceneObjectType soType)
        {
            QuestCompletionByTroops byTroops;
            using (var user = AppModel.ReadUser())
            {
                byTroops = user.Quests.GetCompletionByTroops(questState);
            }

            // Without a troop completion nothing happens and the form stays open.
            if (byTroops == null) return;

            var isOneLevel = byTroops.CountRequired == 1;

            // A quest requiring 1 InfantryUnit1 closes the form, while one requiring 5
            // InfantryUnit1 opens the unit shop.
            if (isOneLevel && _troopsTypeIdsNoTransfer.Contains(byTroops.TroopsTypeId))
            {
                AppViewModel.Forms.Close();
                return;
            }

            OpenUnitShop(soType);
        }

        #region quest prototypes ids and target  buildings slots

        /// <summary>
        /// Quest prototype ids matched in GetTargetSlot. Each promo id shares the slot of its
        /// regular counterpart.
        /// </summary>
        enum NordsBuildQuestPrototypes
        {
            Brewery1 = 200102,
            Brewery2 = 200114,
            Warehouse1 = 200106,
            Warehouse2 = 200122,
            Bank1 = 200107,
            Bank2 = 200123,
            Barracks = 200109,
            BuyTurret = 200146,
            BuyTurretPromo = 70760, //Promo Action quest id
            BuyImmortals = 200163,
            BuyImmortalsPromo = 70631,
            BuildDragonLair = 200156,
        }

        /// <summary>
        /// Sector slot numbers that the matching quests point the player to.
        /// </summary>
        enum NordsBuildingTargetSlots
        {
            Brewery1 = 21,
            Brewery2 = 20,
            Warehouse1 = 124,
            Warehouse2 = 118,
            Bank1 = 125,
            Bank2 = 134,
            Barracks = 119,
            Turret = 1008,
            Robots = 3000,
            BuildDragonLair = 100
        }

        #endregion

        protected override void DoBunkerUpgradeAction()
        {
            MoveToTargetBuilding(BuildingTypeId.BuildingIdBunker);
        }

        /// <summary>
        /// Brewery quests return their fixed slot at once when the building there is at level 1.
        /// Otherwise they defer to SetSlotForWizard, as the other building and purchase quests do.
        /// For Brewery1, a level-1 building on slot 21 yields 21.
        /// </summary>
        protected override int? GetTargetSlot(UserReadGuard user, int prototypeId, int sotId)
        {
            switch ((NordsBuildQuestPrototypes) prototypeId)
            {
                case NordsBuildQuestPrototypes.Brewery1:
                    var so1 = user.Sector.GetBuildingOnSlot((int) NordsBuildingTargetSlots.Brewery1);
                    if (so1.Level == 1) return (int) NordsBuildingTargetSlots.Brewery1;
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Brewery1,sotId);

                case NordsBuildQuestPrototypes.Bank1:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Bank1, sotId);

                case NordsBuildQuestPrototypes.Bank2:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Bank2, sotId);

                case NordsBuildQuestPrototypes.Warehouse1:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Warehouse1, sotId);

                case NordsBuildQuestPrototypes.Warehouse2:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Warehouse2, sotId);

                case NordsBuildQuestPrototypes.Barracks:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Barracks, sotId);

                case NordsBuildQuestPrototypes.Brewery2:
                    var so2 = user.Sector.GetBuildingOnSlot((int) NordsBuildingTargetSlots.Brewery2);
                    if (so2.Level == 1) return (int) NordsBuildingTargetSlots.Brewery2;
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Brewery2, sotId);

                case NordsBuildQuestPrototypes.BuyTurretPromo:
                case NordsBuildQuestPrototypes.BuyTurret:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Turret, sotId);

                case NordsBuildQuestPrototypes.BuyImmortalsPromo:
                case NordsBuildQuestPrototypes.BuyImmortals:
                    return QuestsUtils.SetSlotForWizard(user, (int) NordsBuildingTargetSlots.Robots, sotId);

                // The dragon lair quest returns slot 100 directly, without SetSlotForWizard.
                case NordsBuildQuestPrototypes.BuildDragonLair:
                    return (int) NordsBuildingTargetSlots.BuildDragonLair;
            }

            // Any prototype id not listed above, including ids outside the enum, yields no target
            // slot.
            return null;
        }
    }
}
