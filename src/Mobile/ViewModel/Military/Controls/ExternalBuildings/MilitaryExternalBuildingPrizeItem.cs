/*
 * Shows a black-market prize by its type id. The item is looked up in static data, and its boost
 * duration, stored in seconds, is formatted as a full time span for display.
 */
using Assets.Core.Model.Common;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;

namespace Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings
{
  public class MilitaryExternalBuildingPrizeItem : SimpleContext, ISettableContext<int>
  {
    public readonly IntProperty TypeId = new IntProperty();
    public readonly StringProperty PrizeValue = new StringProperty();

    public void Set(int value)
    {
      // Precondition: value must be a known item id whose entry has boost data, because both are
      // dereferenced directly.
      BlackMarketItem prize = StaticData.Current.BlackMarketData.GetType(value);

      PrizeValue.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(prize.BoostData.TimeSeconds), 
                                                        DateFormatModes.Full, false, false, true));

      TypeId.Set(value);
    }
  }
}
