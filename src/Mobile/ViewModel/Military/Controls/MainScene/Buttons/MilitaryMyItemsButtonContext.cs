/*
 * Gives the military My Items button its total by adding the items found in four tab groups
 * (units, sector items, resources, misc) to the count of active items.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Tabs;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;
using Assets.Mobile.ViewModel.Military.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Military.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Military.Controls.MainScene.Buttons
{
    public class MilitaryMyItemsButtonContext : MyItemsButtonContext
    {
        #region Protected

        protected override int GetAllItemsCount(UserReadGuard user)
        {
            // These group links decide which categories are counted; a category left out of this
            // list does not add to the button total.
            List<MultiTabContext<Categories>.GroupLink> groupsToCount = new List<MultiTabContext<Categories>.GroupLink>();
            groupsToCount.Add(UnitsTabExtendedContext.GetGroupLink());
            groupsToCount.Add(MilitarySectorItemsTabContext.GetGroupLink());
            groupsToCount.Add(MilitaryResourcesItemsTabContext.GetGroupLink());
            groupsToCount.Add(MiscTabExtendedContext.GetGroupLink());

            return MyItemsBaseTabContext.GetItemsCount(user, groupsToCount)
                + MilitaryActiveItemsTabContext.GetActiveItemsCount(user);
        } 

        #endregion
    }
}
