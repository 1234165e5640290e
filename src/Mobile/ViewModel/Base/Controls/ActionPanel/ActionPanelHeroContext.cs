/*
 * Hero tab of the action panel. It holds inventory item slots, by default one for powdering and
 * one for upgrading, and derives the tab's badge and nearest timer from them. Refresh fills the
 * slots before calling the base refresh, so the slot list is already current when the base runs.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
    public class ActionPanelHeroContext : BaseActionPanelTabContext
    {
        public readonly ContextList<ActionPanelInventoryItemContext> InventoryItems = new ContextList<ActionPanelInventoryItemContext>();

        public ActionPanelHeroContext()
        {
        }

        protected override void Subscribe(UserReadGuard user)
        {
            base.Subscribe(user);
            Subscriber.Enable(user.Inventory.OnInventoryChanged);
            Subscriber.Enable(user.InventoryDestroyers.OnChanged);

            Subscriber.Enable(user.Skills.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            SetInventoryItems(user);
            base.Refresh(user);
        }


        protected virtual void SetInventoryItems(UserReadGuard user)
        {
            // Powdering comes first, then upgrading; subclasses may override this method to supply
            // other slots.
            InventoryItems.Set(user, new[]
            {
                new ActionPanelInventoryItemContext.State(ActionPanelInventoryItemContext.InventoryTypes.Powdering),
                new ActionPanelInventoryItemContext.State(ActionPanelInventoryItemContext.InventoryTypes.Upgrading)
            });
        }

        protected override ProgressInfo GetNearest(UserReadGuard user)
        {
            // Keeps the slots' construction infos that are in progress and takes the one with the
            // least time left; when none qualifies, the progress info wraps null.
            return new ConstructionProgressInfo(GetConstructionObjInfos(user)
                    .Where(IsObjectInProgress).OrderBy(info => info.LeftTime)
                    .FirstOrDefault());
        }

        protected sealed override string GetBage(UserReadGuard user)
        {
            int total, used;
            GetBageInfo(user, out total, out used);
            // Used slots over available slots, e.g. "1/2".
            return string.Format("{0}/{1}", used, total);
        }

        protected virtual IEnumerable<ConstructionObjInfo> GetConstructionObjInfos(UserReadGuard user)
        {
            return InventoryItems.List.Select(x => x.GetConstructionInfo(user));
        }

        /// <summary>
        /// Null slots and unavailable slots are skipped. Each available slot adds to total, and it
        /// also adds to used when its construction is in progress.
        /// </summary>
        protected virtual void GetBageInfo(UserReadGuard user, out int totalCount, out int usedCount)
        {
            totalCount = 0;
            usedCount = 0;

            foreach (var itemContext in InventoryItems.List)
            {
                if (itemContext == null || !itemContext.IsAvailable(user))
                    continue;

                totalCount += 1;

                var buildingInfo = itemContext.GetConstructionInfo(user);
                if (buildingInfo != null && buildingInfo.IsInProgress)
                {
                    usedCount += 1;
                }
            }
        }
    }
}
