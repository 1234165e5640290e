/*
 * A compact trophy item that changes only what Value shows for troops and boosts, after the base
 * fill.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using static Assets.Mobile.ViewModel.Base.Forms.Questinfo.Trophies;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Controls.TrophyItems
{
	public class TrophyItemMiniContext : TrophyItemRegularContext
    {
        #region Set

        protected override void SetTroopItem()
        {
            base.SetTroopItem();

            // The base value is replaced with the raw troop count.
            Value.Set(Params.Count);
        }

        protected override void SetBoostItem()
	    {
            base.SetBoostItem();

            ItemsQuantity.Set(GetFormatedValue(Params.Count));
            // The count moves to ItemsQuantity, and Value shows the boost's text value instead.
            Value.Set(Params.StringValue);
        }    

        #endregion
    }
}
