/*
 * Merges every pair of same-type, same-level gems in the Gems list into one gem a level higher,
 * repeating up to the gem lab's craft level limit. PreEdit snapshots the list, applies the merges
 * locally and enqueues OnChanged. Edit then replaces the list with the gems in the output and
 * subtracts any price, and Undo restores the snapshot. Validate requires gems and a gem lab, and
 * PreEdit relies on that when it reads the lab without a null check.
 */
using System;
using System.Linq;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Gems.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Common.Errors;
using Json;

namespace Assets.Core.Model.Gameplay.Gems.Commands
{
	public class UpgradeAllGemsCmd : UserEditCmd<UpgradeAllGemsCmd.Output> 
	{
	    /// <summary>
	    /// Snapshot of the Gems list taken at the start of PreEdit, used by Undo.
	    /// </summary>
	    private readonly CachedList<SceneObject, long> _oldGems;

		public UpgradeAllGemsCmd() 
		{
			EventCategory = Assets.Core.Model.Common.Analytics.EventCategory.Gems;

			Init("UpgradeAllGems");
		    _oldGems = new CachedList<SceneObject, long>();
		}

	    protected override void Validate(UserReadGuard user) 
		{
			if (!user.Gem.HasData || user.Gem.Gems == null || user.Gem.Gems.Count == 0)
				throw new ClientLogicException(ErrorCode.Gem_UserDoesntHaveGems, "User doesn't have gems");
			if (user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab) == null)
				throw new ClientLogicException(ErrorCode.Gem_GemLabIsNotAppropriateLevel, "Gem lab not found. Built it.");
		}

		protected override void PreEdit(UserEditGuard user)
		{
		    _oldGems.AddRange(user.Gem.Gems);

	        SceneObject gemLab = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdGemsLab);
            int? levelLimit = gemLab.Type.BuildingInfo.GetLevelInfo(gemLab.Level).GemCraftLevelLimit;
            
	        // Levels are handled in ascending order and the groups are rebuilt for each level, so
	        // gems created at one level are merged again at the next. With limit 3 and four
	        // level-1 gems of one type, the result is two level-2 gems and then one level-3 gem. A
	        // null limit performs no merges, and a new gem's level never exceeds the limit.
	        for(int currentLevel = 1; levelLimit != null && currentLevel < levelLimit.Value; currentLevel += 1)
            {
                // ToList materializes the groups and the candidates before Gems is changed inside
                // the loop.
                foreach (var gemsGroup in user.Gem.Gems.GroupBy(g => g.TypeId).ToList())
                {
                    var gems = gemsGroup.Where(g => g.Level == currentLevel).ToList();
                    // Gems are taken two at a time; an odd gem left over stays at its level.
                    for (int i = 0; i + 1 < gems.Count; i += 2)
                    {
                        SceneObject first = gems[i];
                        SceneObject second = gems[i + 1];

                        SceneObject added = new SceneObject
                        {
                            Id = user.Gem.IncrementNextObjectId(),
                            TypeId = gemsGroup.Key,
                            GemInfo = new GemObjInfo(),
                            ConstructionInfo = new ConstructionObjInfo {Level = currentLevel + 1}
                        };

                        user.Gem.Gems.Add(added);
                        user.Gem.Gems.RemoveAll(g => g.Id == first.Id || g.Id == second.Id); 
                    }
                }
            }


		    user.Gem.OnChanged.Enqueue();

		}

		protected override void Edit(UserEditGuard user, Output output) 
		{
			user.Gem.UpdateGems(output.Gems);

			if (output.Price != null)
				user.Resources.Substract(output.Price);
		}

        protected override bool Undo(UserEditGuard user)
        {
            user.Gem.UpdateGems(_oldGems);
            return false;
        }

        public class Output 
		{
            [Json("g")] public CachedList<SceneObject, long> Gems; 
			[Json("p")] public Resources Price;
		}
	}
}
