/*
 * Asks the player to confirm replacing an active effect item with a new one, showing both items'
 * icons and power. Set copies the State into properties and maps each item id to an icon index by
 * effect type. OK closes the alert and then runs the State callback, while Cancel only closes.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
  using System;

  using Assets.Core.Model.Gameplay.Effects;
  using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Core.ViewModel.Common.Contextes.Core;
  using Assets.Mobile.ViewModel.Base.Helpers;


  /// <summary>
  /// Context for displaying an alert for a replacement confirmation
  /// </summary>
  public class ReplacementAlertPopupContext : PopupContext<ReplacementAlertPopupContext.State>
  {
    public readonly StringProperty Message = new StringProperty();
    public readonly IntProperty ReplaceType = new IntProperty();
    public readonly IntProperty NewItemIcon = new IntProperty();
    public readonly IntProperty OldItemIcon = new IntProperty();
    public readonly IntProperty NewItemPower = new IntProperty();
    public readonly IntProperty OldItemPower = new IntProperty();
    
    /// <summary>
    /// Must be assigned before GetIconIndex runs, since that method switches on it; Set keeps that
    /// order.
    /// </summary>
    private EffectTypeId _effectTypeId;

    protected override void Set()
    {
      this.Message.Set(this.CurrentState.Message);
      // ReplacementItemType is read as an EffectTypeId, and the item ids as BlackMarketItemId
      // values.
      this._effectTypeId = (EffectTypeId)this.CurrentState.ReplacementItemType;

      this.ReplaceType.Set(this.CurrentState.ReplacementItemType);
      this.NewItemIcon.Set(this.GetIconIndex(this.CurrentState.NewItemId));
      this.NewItemPower.Set(this.CurrentState.NewItemPower);
      this.OldItemIcon.Set(this.GetIconIndex(this.CurrentState.OldItemId));
      this.OldItemPower.Set(this.CurrentState.OldItemPower);
    }

    public void OnOkClick()
    {
      // The alert closes before the callback runs; a null callback just closes.
      this.CloseAlert();
      if (this.CurrentState.OnDialogResult != null)
      {
        this.CurrentState.OnDialogResult();
      }
    }

    public void OnCancelClick()
    {
      this.CloseAlert();
    }

    public void CloseAlert()
    {
      this.Close(true);
    }

    private int GetIconIndex(int item)
    {
      var blackMarketItemId = (BlackMarketItemId)item;
      // Both protection effects use ShieldHelper, and all three power-bonus effects use
      // BlackMarketItemHelper.
      switch (this._effectTypeId)
      {
        case EffectTypeId.UserFullProtection:
          return ShieldHelper.GetIconBgIndex(blackMarketItemId);
        case EffectTypeId.UserProtectionIntelligence:
          return ShieldHelper.GetIconBgIndex(blackMarketItemId);
        case EffectTypeId.UserAttackPowerBonus:
          return BlackMarketItemHelper.GetIncreasePowerIconIndex(blackMarketItemId);
        case EffectTypeId.UserDefensePowerBonus:
          return BlackMarketItemHelper.GetIncreasePowerIconIndex(blackMarketItemId);
        case EffectTypeId.UserAttackAndDefensePowerBonus:
          return BlackMarketItemHelper.GetIncreasePowerIconIndex(blackMarketItemId);
      }

      // Any other effect type yields -1.
      return -1;
    }

    public class State
    {
      public string Message;
      public Action OnDialogResult;
      public int ReplacementItemType;
      public int NewItemId;
      public int OldItemId;
      public int NewItemPower;
      public int OldItemPower;
    }
  }
}
