/*
 * Moves a RectTransform according to a bound troop type. It uses two parallel inspector lists,
 * where each type in _troopTypes has its vector at the same index in _positions. Types that are
 * not listed leave the transform as it is. The mode decides whether the vector is an absolute
 * local position or an offset added to the current one.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using UnityEngine;

namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
  public partial class TroopIconHelper : Binding
  {
    [SerializeField]
    protected RectTransform _rectTransform;
    [SerializeField]
    protected TroopIconHelper.Modes _mode;
    [SerializeField]
    protected List<int> _troopTypes;
    [SerializeField]
    protected List<Vector3> _positions;
    private Property<int> _troopType;

    protected override void Bind()
    {
      this._troopType = this.FindProperty<int>(this.Path);
      if (this._troopType != null)
        this._troopType.OnChange += new System.Action(this.OnChange);
    }

    protected override void Unbind()
    {
      if (this._troopType == null)
        return;
      this._troopType.OnChange -= new System.Action(this.OnChange);
    }

    protected override void OnChange()
    {
      int troopType = this._troopType.Value;
      if (!this._troopTypes.Contains(troopType))
        return;
      Vector3 position = new Vector3();
      switch (this._mode)
      {
        case TroopIconHelper.Modes.SetPosition:
          // IndexOf returns the first match, so a type listed twice uses its first vector.
          position = this._positions[this._troopTypes.IndexOf(troopType)];
          break;
        case TroopIconHelper.Modes.AddOffset:
          Vector3 offset = this._positions[this._troopTypes.IndexOf(troopType)];
          // Offsets accumulate: offset (0,5,0) applied to (10,0,0) gives (10,5,0), and the next
          // change gives (10,10,0).
          position = offset + this._rectTransform.localPosition;
          break;
      }
      this._rectTransform.localPosition = position;
    }
  }
}
