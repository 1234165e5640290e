/*
 * Fills one row of the gem-extraction list from a black-market item and an extractor type, and
 * reports clicks to the owner. Set derives the action from how many such items the user has, then
 * fills the texts, ids and, for market actions only, the price. Click reports the action and item
 * id stored by the last Set to every handler added through AddOnClickHandler.
 */
namespace Assets.Mobile.ViewModel.Base.Popups.RemoveGemsPopup
{
  using System;

  using Assets.Core.Model.Gameplay;
  using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Core.ViewModel.Common.Contextes.Core;
  using Assets.Mobile.ViewModel.Base.Controls;
  using Assets.Mobile.ViewModel.Base.Helpers.Gems;

  /// <summary>
  /// RemoveGemItemDto
  /// </summary>
  public class ExtractGemListItemContext : SimpleContext, ISettableContext2<ExtractGemListItemContext.Params>
  {
    /// <summary>
    /// OnClick
    /// </summary>
    public Action<ExtractorActionType, int?> OnClick;

    /// <summary>
    /// Extractor Item
    /// </summary>
    public readonly ExtractGemItemContext Item = new ExtractGemItemContext();

    /// <summary>
    /// Title
    /// </summary>
    public readonly StringProperty Name = new StringProperty();

    /// <summary>
    /// Description
    /// </summary>
    public readonly StringProperty Description = new StringProperty();

    /// <summary>
    /// Action Text
    /// </summary>
    public readonly StringProperty ButtonText = new StringProperty();

    /// <summary>
    /// Action Type
    /// </summary>
    public readonly IntProperty ExtractorActionTypeId = new IntProperty();

    /// <summary>
    /// Extractor Type
    /// </summary>
    public readonly IntProperty ExtractorTypeId = new IntProperty();

    /// <summary>
    /// Resources
    /// </summary>
    public readonly ResourcesContext Resources = new ResourcesContext();
    
    /// <summary>
    /// Action chosen by the last Set, passed back on Click.
    /// </summary>
    private ExtractorActionType _actionType;

    /// <summary>
    /// Id of the item from the last Set, or null when the row has no item.
    /// </summary>
    private int? _itemId;

    public void Set(UserReadGuard user, Params data)
    {
      var itemCount = ExtractGemHelper.GetExtractGemItemsCount(user, data.Item);
      // The action depends on both the extractor type and the user's count of the item.
      this._actionType = ExtractGemHelper.GetExtractGemActionType(data.ExtractorType, itemCount);

      this._itemId = data.Item == null ? (int?)null : data.Item.Id;

      // A price is shown only for GoToMarket rows that carry an item; all other rows get null.
      this.Resources.Set(
        this._actionType == ExtractorActionType.GoToMarket && data.Item != null
          ? data.Item.GetPrice(user)
          : null,
        string.Empty);
      this.Item.Set(user, data.Item, data.ExtractorType);
      this.Name.Set(ExtractGemHelper.GetExtractorName(data.ExtractorType, data.Item));
      this.Description.Set(ExtractGemHelper.GetExtractGemDescriptionText(data.Item, data.ExtractorType));
      this.ButtonText.Set(ExtractGemHelper.GetExtractGemButtonText(this._actionType));
      this.ExtractorActionTypeId.Set((int)this._actionType);
      this.ExtractorTypeId.Set((int)data.ExtractorType);
    }

    /// <summary>
    /// Handlers accumulate on a multicast delegate, so adding the same one twice makes it run
    /// twice; returning this allows chaining after construction.
    /// </summary>
    public ExtractGemListItemContext AddOnClickHandler(Action<ExtractorActionType, int?> handler)
    {
      this.OnClick += handler;
      return this;
    }

    public void Click()
    {
      if (this.OnClick != null)
      {
        this.OnClick(this._actionType, this._itemId);
      }
    }

    public struct Params
    {
      public BlackMarketItem Item;
      public long GemId;
      public ExtractorType ExtractorType;
    }
  }
}
