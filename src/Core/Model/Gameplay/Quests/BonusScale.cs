/*
 * Maps long points to lists of user prizes and makes scaled copies of that mapping. ScaleBonuses
 * starts from CloneBonusScale, which gives the copy its own lists while sharing the prize objects.
 * It then swaps each prize in those lists for its scaled form, so the source scale's lists keep
 * their entries.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Core.Model.Gameplay.Quests {
  public class BonusScale : Scale<long, List<UserPrize>> {
    public BonusScale() {}

    public new BonusScale Add(long point, List<UserPrize> value) {
      return (BonusScale)base.Add(point, value);
    }

    public BonusScale Clone() {
      return Clone<BonusScale>();
    }

    public BonusScale CloneBonusScale()
    {
       var clone = new BonusScale();
       foreach (var bonus in Items)
       {
        clone.Add(bonus.Key, new List<UserPrize>(bonus.Value));
       }

       return clone;
    }

    public BonusScale ScaleBonuses(double scaleCoef) {
      var res = CloneBonusScale();
      // A coefficient of zero or below returns the copy unscaled.
      if (!scaleCoef.IsGreaterThanZero()) {
        return res;
      }

      if (res.Items == null) {
        return null;
      }
       
      foreach (var value in res.Values) {
        for (var i = 0; i < value.Count; i++) {
          value[i] = value[i].Scale(scaleCoef);
          // When the scaled prize has Resources, Floor is applied to them in place.
          if(value[i].Resources != null)
            value[i].Resources.Floor();
        }
      }
      return res;
    }
  }
}
