/*
 * Links a numeric bound value to a discrete scroll, treating the value as one-based and the scroll
 * index as zero-based in both directions. Values from the model are ignored until the layout
 * system first calls SetLayoutHorizontal or SetLayoutVertical. A finished drag writes the new
 * index back as a value.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Assets.Core.Views.UnityUI.Common.Misc;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
  public class EmblemElementBinding : NumericBinding, ILayoutController
  {
    public UUIDiscreteScroll DiscreteScroll;
    private bool _ready;

    protected override void Bind()
    {
      base.Bind();
      if (this.DiscreteScroll != null)
        this.DiscreteScroll.OnDragFinished += new Action<int>(this.ApplyValue);
    }

    protected override void Unbind()
    {
      base.Unbind();
      if (this.DiscreteScroll != null)
        this.DiscreteScroll.OnDragFinished -= new Action<int>(this.ApplyValue);
    }

    protected override void ApplyNewValue(double val)
    {
      if (!this._ready)
        return;
      // Value 3 selects index 2, and the int cast drops any fractional part.
      if (this.DiscreteScroll != null)
        this.DiscreteScroll.SetIndex(new int?((int) val - 1));
    }

    private void ApplyNewIndex(double? value)
    {
      if (!value.HasValue)
        return;
      this.ApplyNewValue(value.Value);
    }

    private void ApplyValue(int value)
    {
      // A drag that ends on index 0 stores value 1.
      this.SetValue(value + 1);
    }

    public void SetLayoutHorizontal()
    {
      if (this.DiscreteScroll == null)
        return;
      this._ready = true;
      // Replays the current value, which ApplyNewValue may have skipped before layout ran; a null
      // value leaves the scroll unchanged.
      this.ApplyNewIndex(this.GetValue());
    }

    public void SetLayoutVertical()
    {
      if (this.DiscreteScroll == null)
        return;
      this._ready = true;
      this.ApplyNewIndex(this.GetValue());
    }
  }
}
