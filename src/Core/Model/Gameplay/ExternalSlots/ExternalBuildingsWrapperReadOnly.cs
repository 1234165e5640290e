/*
 * Answers read-only queries about a user's external slots and the buildings on them, reading
 * server-held data through GameData. Most queries first check HasData and return null, false, zero
 * or an empty sequence when slot or building data is missing. Troop bonuses, mine output and the
 * screw limit come from per-level tables indexed with level minus one, so level 1 reads the first
 * entry. A price is payable only when the resource wrapper has enough resources and the building
 * data holds enough screws. The constructor is protected, so instances come only from derived
 * classes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.ExternalSlots
{
    /// <summary>
    /// Обертка для работы с внешними постройками.
    /// </summary>
    public class ExternalBuildingsWrapperReadOnly {
        public readonly UserEvent OnChanged = new UserEvent("ExternalBuildings.OnExternalBuildingPrizeChanged");

        /// <summary>
        /// Данные, которые хранятся в сервере.
        /// </summary>
        protected ExternalSlotsData ExternalSlotsData {
            get {
                return GameData.ExternalSlotsData;
            }
        }

        protected readonly EffectWrapper Effects;

        protected readonly SectorWrapper Sector;

        protected readonly ResourceWrapper Resources;

        protected readonly UnitWrapper Units;

        protected readonly UserWrapper User;

        protected readonly UserGameData GameData;

        /// <summary>
        /// Takes the effect, sector, resource and unit sub-wrappers from userWrapper. GameData
        /// comes from the user's game data through MustBeUpdatable.
        /// </summary>
        protected ExternalBuildingsWrapperReadOnly(User user, UserWrapper userWrapper)
        {
            this.Effects = userWrapper.Effect;
            this.Sector = userWrapper.Sector;
            this.Resources = userWrapper.Resources;
            this.Units = userWrapper.Units;
            this.User = userWrapper;

            this.GameData = user.GameData.MustBeUpdatable();
        }
        
        /// <summary>
        /// Данные о постройках.
        /// </summary>
        protected ExternalBuildingsData BuildingsData {
            get {
                return this.HasData ? this.GameData.ExternalSlotsData.BuildingsData : null;
            }
        }

        /// <summary>
        /// Есть ли данные о постройках?
        /// </summary>
        protected bool HasData {
            get {
                return this.ExternalSlotsData != null
                       && this.ExternalSlotsData.BuildingsData != null;
            }
        }

        /// <summary>
        /// Получить информацию о факторке, если она есть.
        /// </summary>
        protected BonusConstructionInfo GetFactoryConstructionInfo(ExternalBuilding building)
        {
            if (building.IsScrewsFactory) {
                return building.ScrewsFactory.ConstructionInfo;
            }
            if (building.IsUserPrizeFactory) {
                return building.UserPrizeFactory.ConstructionInfo;
            }
            return null;
        }

        /// <summary>
        /// Получить список всех построек.
        /// </summary>
        public List<ExternalBuilding> GetAllBuildings()
        {
            return this.HasData ? this.BuildingsData.Buildings : null;
        }

        /// <summary>
        /// Получить список всех слотов под постройки.
        /// </summary>
        public List<ExternalSlot> GetAllSlots()
        {
            return this.HasData ? this.ExternalSlotsData.Slots.ToList() : null;
        }

        /// <summary>
        /// Получить постройку по id.
        /// </summary>
        public ExternalBuilding GetBuildingById(int buildingId)
        {
            return this.HasData ? this.BuildingsData.Buildings.SingleOrDefault(x => x.Id == buildingId) : null;
        }

        /// <summary>
        /// Получить постройку по id слота.
        /// </summary>
        public ExternalBuilding GetBuildingBySlotId(int slotId)
        {
            return this.HasData ? this.BuildingsData.Buildings.SingleOrDefault(x => x.SlotId == slotId) : null;
        }

        /// <summary>
        /// Проверяет, удовлетворяет ли сейчас пользователь требовнаниям, чтобы посторить это здание.
        /// </summary>
        public bool CheckBuidlingRequirementsMet(ExternalBuilding building)
        {
            if (building == null) {
                return false;
            }
            var userLevel = this.GameData.Account.Level;
            return userLevel >= building.Type.UserLevelRequired;
        }

        /// <summary>
        /// Получить правила отмены для активных построек.
        /// </summary>
        public IEnumerable<ExternalBuildingUndoState> GetUndoStatesForActiveBuildings()
        {
            // если построек нет
            if (!HasData || this.BuildingsData.Buildings.IsNullOrEmpty()) {
                yield break;
            }

            foreach (var building in this.BuildingsData.Buildings) {
                yield return building.GetUndoState();
            }
        }

        /// <summary>
        /// Получить постройки на слоте, которые находятся в процессе строительства.
        /// </summary>
        public List<ExternalBuilding> GetBuildingsUnderConstruction()
        {
            if (!this.HasData || this.BuildingsData.Buildings.IsNullOrEmpty()) {
                return null;
            }

            return this.BuildingsData.Buildings
                .Where(x => !x.IsBroken
                    && !x.IsDeploying
                    && x.SlotId.HasValue
                    && x.ConstructionInfo.Level == 1
                    && x.ConstructionInfo.IsInProgress)
                .ToList();
        }

        /// <summary>
        /// Получить развернутые постройки, которые сейчас приносят пользу пользователю.
        /// </summary>
        public IEnumerable<ExternalBuilding> GetDeployedBuildings()
        {
            return this.HasData && !this.BuildingsData.Buildings.IsNullOrEmpty()
                ? this.BuildingsData.Buildings.Where(x => x.IsActive) : null;
        }

        /// <summary>
        /// Идет ли прямо сейчас строительство построек?
        /// </summary>
        public bool IsConstructionInProgress()
        {
            var buildings = GetAllBuildings();
            if (!this.HasData || buildings.IsNullOrEmpty()) {
                return false;
            }
            return buildings.Any(b => b.ConstructionInfo.ConstructionStartTime != null
                && !b.IsBroken
                && !b.IsDeploying);
        }

        /// <summary>
        /// Получить ресурсы, которые генерируют шахты.
        /// </summary>
        public Resources GetMineResources()
        {
            if (!this.HasData) {
                return null;
            }

            var mines = this.BuildingsData.Buildings
                .Where(x => x.TypeId.IsMine() && x.IsActive)
                .ToList();

            if (mines.IsNullOrEmpty()) {
                return null;
            }

            var resources = new Resources();
            foreach (var mine in mines) {
                resources.Add(mine.Type.LevelInfos[mine.ConstructionInfo.Level - 1].Resources);
            }

            return resources;
        }

        /// <summary>
        /// Получить ресурс-гвозди, которые производят все факторки бонусом.
        /// </summary>
        public double GetScrews()
        {
            if (!this.HasData) {
                return 0d;
            }
            return this.BuildingsData.Screws;
        }

        /// <summary>
        /// Получить бонус атаки для юнитов.
        /// </summary>
        public double GetTroopsAttackBonus(int typeId)
        {
            if (!this.HasData || this.BuildingsData.Buildings.IsNullOrEmpty()) {
                return 0;
            }
            var totalBonus = 0;

            foreach (var building in this.BuildingsData.Buildings) {
                var bonusInfo = GetTroopsBonus(building);
                if (bonusInfo == null || bonusInfo.AttackBonus.IsNullOrEmpty()) {
                    continue;
                }
                int value;
                if (bonusInfo.AttackBonus.TryGetValue(typeId, out value)) {
                    totalBonus += value;
                }
            }

            return totalBonus;
        }

        /// <summary>
        /// Получить бонус защиты для юнитов.
        /// </summary>
        public double GetTroopsDefenceBonus(int typeId)
        {
            if (!this.HasData || this.BuildingsData.Buildings.IsNullOrEmpty()) {
                return 0;
            }
            var totalBonus = 0;
            foreach (var building in this.BuildingsData.Buildings) {
                var bonusInfo = GetTroopsBonus(building);
                if (bonusInfo == null || bonusInfo.DefenceBonus.IsNullOrEmpty()) {
                    continue;
                }
                int value;
                if (bonusInfo.DefenceBonus.TryGetValue(typeId, out value)) {
                    totalBonus += value;
                }
            }

            return totalBonus;
        }

        /// <summary>
        /// Получить бонус скорости передвижения для юнитов.
        /// </summary>
        public double GetTroopsMoveSpeedBonus(int typeId)
        {
            if (!this.HasData || this.BuildingsData.Buildings.IsNullOrEmpty()) {
                return 0;
            }
            var totalBonus = 0;
            foreach (var building in this.BuildingsData.Buildings) {
                var bonusInfo = GetTroopsBonus(building);
                if (bonusInfo == null || bonusInfo.SpeedBonus.IsNullOrEmpty()) {
                    continue;
                }
                int value;
                if (bonusInfo.SpeedBonus.TryGetValue(typeId, out value)) {
                    totalBonus += value;
                }
            }

            return totalBonus;
        }

        /// <summary>
        /// Получить бонус юнитов для указанной постройки.
        /// </summary>
        private ExternalBuildingTroopsBonus GetTroopsBonus(ExternalBuilding building)
        {
            // если постройка еще не создана, ее бонусы не учитываются
            if (!building.IsActive || building.ConstructionInfo.Level == 0) {
                return null;
            }
            return building.Type.LevelInfos[building.ConstructionInfo.Level - 1].TroopsBonus;
        }

        /// <summary>
        /// Получить вместимость ресурса-гвоздя.
        /// </summary>
        public double GetCommandCenterScrewsLimit()
        {
            var settings = AppModel.Settings.Features.ExternalSlots;
            if (!settings.BuildingsEnabled || !this.HasData) {
                return 0d;
            }
            // The result is dereferenced below without a null check, so the sector is expected to
            // contain a command center.
            var commandCenter = this.Sector.GetBuildingByType(SceneObjectTypeId.CommandCenter);
            return settings.BuildingsSettings.MaxScrewsByCommandCenterLevel[commandCenter.Level - 1];
        }

        /// <summary>
        /// Получить юнитов, находящихся в слоте.
        /// </summary>
        public List<Unit> GetUnitsOnSlot(int slotId)
        {
            if (!this.HasData) {
                return null;
            }
            var units = this.Units.GetUnits(UnitFilterTypeId.Any, UnitFilterStateId.InThisSector, UnitFilterOwnerId.ThisUser | UnitFilterOwnerId.Ally);
            return units.Where(x => x.TargetExternalSlotId.HasValue && x.TargetExternalSlotId == slotId
                && x.StateInTargetSector != null).ToList();
        }

        /// <summary>
        /// Проверка на то, что на текущий момент можно вычесть цену.
        /// </summary>
        public bool CanSubstractPrice(ExternalBuildingPrice price)
        {
            // если нет данных о постройках
            if (!this.HasData) {
                return false;
            }

            return this.Resources.IsEnough(price.Resources) && CanSubstractScrews(price.Screws);
        }

        /// <summary>
        /// Проверка на то, что на текущий момент можно вычесть указанное количество гвоздей.
        /// </summary>
        public bool CanSubstractScrews(double screws)
        {
            // если нет данных о постройках
            if (!this.HasData) {
                return false;
            }

            return this.BuildingsData.Screws >= screws;
        }

        /// <summary>
        /// Получить слот по id.
        /// </summary>
        public ExternalSlot GetSlotById(int slotId)
        {
            return this.HasData ? this.ExternalSlotsData.Slots.FirstOrDefault(x => x.Id == slotId) : null;
        }

        /// <summary>
        /// Получить слоты, на которых идет строительство.
        /// </summary>
        public IEnumerable<ExternalSlot> GetSlotsUnderConstruction()
        {
            // если нет построек
            if (!HasData || this.BuildingsData.Buildings.IsNullOrEmpty()) {
                yield break;
            }

            foreach (var building in this.BuildingsData.Buildings) {
                // постройки еще нет
                if (building.ConstructionInfo == null) {
                    continue;
                }

                // если идет апгрейд
                if (building.ConstructionInfo.ConstructionStartTime != null) {
                    yield return building.MainSlot;
                }
            }
        }

        /// <summary>
        /// Looks up a building by integer type id. Find returns the first stored building of that
        /// type. When none exists, or the stored one has no Buyable, the buying wrapper supplies
        /// the building instead. Returns null without data and never falls back in that case.
        /// </summary>
        public ExternalBuilding this[int typeId] {
            get {
                if (!this.HasData) {
                    return null;
                }

                var b = this.BuildingsData.Buildings.Find(x => (int)x.TypeId == typeId);
                if (b == null || b.Buyable == null) {
                    return this.User.Buying.GetBuyingExternalBuilding(typeId);
                }
                return b;
            }
        }

    }
}
