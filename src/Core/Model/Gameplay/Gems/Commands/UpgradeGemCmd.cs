/*
 * Merges exactly two gems of the same type and level into one gem a level higher. Validate checks
 * the ids, the max level from the type's static data and the gem lab's craft limit, and collects
 * the gems into _oldGems in input order. PreEdit then builds the new gem from the first one, swaps
 * it in for the inputs and enqueues OnChanged. Edit replaces the gem list with the output and
 * subtracts any price, while Undo removes the new gem and re-adds the originals.
 */
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Gems.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Commands
{
    public class UpgradeGemCmd : UserEditCmd<UpgradeGemCmd.Input, UpgradeGemCmd.Output> 
	{
		public class Input 
		{
            [Json("g")] public long[] GemIds;
		}

		public class Output
		{
            [Json("g")] public CachedList<SceneObject, long> Gems;
            [Json("p")] public Resources Price;
		}

	    /// <summary>
	    /// Filled by Validate; Undo re-adds these objects.
	    /// </summary>
	    private SceneObject[] _oldGems;
	    /// <summary>
	    /// The gem created by PreEdit, removed again by Undo.
	    /// </summary>
	    private SceneObject _newGem;

		public UpgradeGemCmd(params long[] gemIds)
		{
			EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Gems;

			const string name = "UpgradeGem";
			Init(name, new Input { GemIds = gemIds });
		}

		protected override void Validate(UserReadGuard user, Input input)
		{
		    if (input.GemIds == null || input.GemIds.Length != 2)
		        throw new ClientLogicException(ErrorCode.Gem_IncorrectGemsCountForUpgrade,
		            "Gems count to upgrade is incorrect");

            if (!user.Gem.HasData || user.Gem.Gems == null || user.Gem.Gems.Count == 0)
		        throw new ClientLogicException(ErrorCode.Gem_UserDoesntHaveGems, "User doesn't have gems");
            
			SceneObject gem = user.Gem.Get(input.GemIds[0]);
            if (gem == null)
                throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");

		    SceneObjectType soType = StaticData.GetObjectType(gem.TypeId);
            _oldGems = new SceneObject[input.GemIds.Length];
		    _oldGems[0] = gem;

            // The maximum level is one more than the number of level infos: with four entries, a
            // level 5 gem is rejected.
            if (gem.Level >= soType.GemInfo.LevelInfos.Length + 1)
                throw new ClientLogicException(ErrorCode.Gem_GemIsAlreadyOfMaxLevel, "Gem is already of max level");

            for (int i = 1; i < input.GemIds.Length; i++) 
			{
				// Rejects an id that repeats an earlier one, as in ids {7, 7}, so one gem cannot
				// count twice.
				if (input.GemIds.Take(i).Contains(input.GemIds[i]))
				    throw new ClientLogicException(ErrorCode.Gem_IncorrectGemsCountForUpgrade,
				        "Gems count to upgrade is incorrect");

				SceneObject otherGem = user.Gem.Get(input.GemIds[i]);
				if (otherGem == null)
                    throw new ClientLogicException(ErrorCode.Gem_GemNotFound, "Can't find gem");

			    // Matching compares ConstructionInfo.Level, the same field the new gem's level is
			    // built from.
			    if (otherGem.TypeId != gem.TypeId || otherGem.ConstructionInfo.Level != gem.ConstructionInfo.Level)
                    throw new ClientLogicException(ErrorCode.Gem_IncostintentGemsTypeOrLevel, "Gems to upgrade are of different types or levels");

                _oldGems[i] = otherGem;
			}

		    SceneObject gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);

            if (gemLab == null)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
                    "Gem lab is not appropriate level for crafting such gem");

            int? levelLimit = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level).GemCraftLevelLimit;
            // The resulting level must fit the lab: with limit 4, a level 4 gem, which would
            // become level 5, is rejected. A null limit allows any level.
            if (levelLimit != null && gem.Level + 1 > levelLimit.Value)
                throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel,
                    "Gem lab is not appropriate level for crafting such gem");
        }

		protected override void PreEdit(UserEditGuard user, Input input)
		{
			_newGem = new SceneObject
			{
				Id = user.Gem.IncrementNextObjectId(),
				TypeId = _oldGems[0].TypeId,
				GemInfo = new GemObjInfo(),
				ConstructionInfo = new ConstructionObjInfo { Level = _oldGems[0].ConstructionInfo.Level + 1 }
			};

			// Removal is by id, so every gem whose id is in the input is dropped.
			user.Gem.Gems.RemoveAll(g => input.GemIds.Contains(g.Id));
			user.Gem.Gems.Add(_newGem);

			user.Gem.OnChanged.Enqueue();
		}

		protected override void Edit(UserEditGuard user, Input input, Output output) 
		{
			user.Gem.UpdateGems(output.Gems);

			if (output.Price != null)
				user.Resources.Substract(output.Price);
		}

        protected override bool Undo(UserEditGuard user, Input input)
        {
            user.Gem.Gems.Remove(_newGem);
            user.Gem.Gems.AddRange(_oldGems);
			user.Gem.OnChanged.Enqueue();
            return false;
        }
	}
}
