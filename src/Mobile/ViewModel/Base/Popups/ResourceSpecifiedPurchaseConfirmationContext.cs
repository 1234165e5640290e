/*
 * Confirms a purchase whose cost is in a single resource. Set shows the State text and picks which
 * amount and icon to display. OnClick runs the State callback and then closes the popup.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
  using System;
  using System.Collections.Generic;

  using Assets.Core.Model.Gameplay.Common;
  using ResourceType = Assets.Core.Model.Gameplay.Common.ResourceTypeId;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Core.ViewModel.Common.Contextes.Core;

  /// <summary>
  /// Context for confirming a purchase paid with a specified resource
  /// </summary>
  public class ResourceSpecifiedPurchaseConfirmationContext : PopupContext<ResourceSpecifiedPurchaseConfirmationContext.State>
  {
    public readonly StringProperty Text = new StringProperty();
    public readonly IntProperty ResourceCount = new IntProperty();
    public readonly IntProperty ResourceTypeId = new IntProperty();

    /// <summary>
    /// Maps a resource type to the icon index the view expects: BlackCrystals is 0 and GoldMoney
    /// (cash) is 1.
    /// </summary>
    private readonly Dictionary<int, int> _resourceIndex = new Dictionary<int, int>
    {
      { (int)ResourceType.BlackCrystals, 0 },
      { (int)ResourceType.GoldMoney, 1 }
    };
    
    protected override void Set()
    {
      this.Text.Set(this.CurrentState.Text);

      // GoldMoney wins when both are positive. For example, 0 gold and 25 black crystals shows 25
      // with icon index 0. When both are zero, ResourceCount and ResourceTypeId are left as they
      // were.
      if (this.CurrentState.Resources.GoldMoney > 0)
      {
        this.ResourceCount.Set((int)this.CurrentState.Resources.GoldMoney);
        this.ResourceTypeId.Set(this._resourceIndex[(int)ResourceType.GoldMoney]);
      }
      else if (this.CurrentState.Resources.BlackCrystals > 0)
      {
        this.ResourceCount.Set((int)this.CurrentState.Resources.BlackCrystals);
        this.ResourceTypeId.Set(this._resourceIndex[(int)ResourceType.BlackCrystals]);
      }
    }

    public void OnClick()
    {
      // The callback runs before the popup closes.
      this.CurrentState.OnClick();
      this.ClosePopup();
    }

    public class State
    {
      public Resources Resources;
      public string Text;
      public Action OnClick;
    }
  }
}
