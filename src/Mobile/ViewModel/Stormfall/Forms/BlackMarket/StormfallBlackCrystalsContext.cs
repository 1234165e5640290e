/*
 * Backs the black crystals part of the black market form, with its resource fixed to black
 * crystals. Each Refresh runs the base refresh and then rebuilds Drawings with one index for each
 * inventory item whose static scene object is a spellbook, upgrade chamber or skeleton crafting
 * assembly.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Inventory;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.BlackMarket
{
    public class StormfallBlackCrystalsContext : BlackCrystalsContext
    {
        public readonly ContextList<BlackMarketDrawingContext> Drawings = new ContextList<BlackMarketDrawingContext>();
        protected override ResourceTypeId ResourceType { get { return ResourceTypeId.BlackCrystals; } }

        protected override void Refresh(UserReadGuard user)
        {
            base.Refresh(user);

            Drawings.Set(user, GetDrawings(user));
        }

        /// <summary>
        /// An iterator, so the inventory is counted only when Drawings.Set enumerates it.
        /// </summary>
        private IEnumerable<int> GetDrawings(UserReadGuard user)
        {
            int drawings = 0;
            for (int i = 0; i < user.Inventory.Inventory.Count; i++)
            {
                var item = user.Inventory.Inventory[i];
                // Each inventory id is expected to match a static scene object, since its type is
                // read with no check.
                var so = StaticData.Current.SceneObjects.Find(o => o.SceneObjectId == item.InventoryId);
                var type = so.Type;
                if (type == SceneObjectType.Spellbook || type == SceneObjectType.UpgradeChamber || type == SceneObjectType.SkeletonCraftingAssembly)
                {
                    drawings++;
                }
            }
            
            // Yields positions rather than item ids; two spellbooks and one upgrade chamber give
            // 0, 1 and 2.
            for (int i = 0; i < drawings; i++)
            {
                yield return i;
            }
        }
    }
}
