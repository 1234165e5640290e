/*
 * Shows the contents of one alliance mission chest: Set stores the step index and, when an item id
 * is given and static data has a bonus pack for it, fills Items with trophy item contexts built
 * from that pack. Without an item id or a pack, Items keeps its previous contents.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using Assets.Mobile.ViewModel.Base.Forms.Questinfo;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
  public class AllianceMissionChestContext : SimpleContext, ISettableContext2<AllianceMissionChestContext.Params>
  {
    public class Params
    {
      public int Index;
      public BlackMarketItemId? ItemId;
      public Action Callback;
    }

    public readonly IntProperty Index = new IntProperty();
    public readonly ContextList<TrophyItemRegularContext> Items = new ContextList<TrophyItemRegularContext>();

    public void Set(UserReadGuard user, Params value)
    {
      this.Index.Set(value.Index);
      if (!value.ItemId.HasValue)
        return;
      // The item id's numeric value indexes the static bonus pack table.
      Assets.Core.Model.Gameplay.Common.UserPrize staticBonusPack = StaticData.Current.BlackMarketData.StaticBonusPacks[(int) value.ItemId.Value];
      if (staticBonusPack == null)
        return;
      this.Items.Set(user, TrophiesHelper.GetTrophyItemContexts(user, staticBonusPack, new TrophiesHelper.MakerParams()));
    }
  }
}
