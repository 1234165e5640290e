/*
 * Skin loading binding that passes each incoming value through
 * TowerSkinNameHelper.Instance.GetSpriteName and hands the resulting sprite name to the base
 * loader.
 */
namespace Assets.Mobile.Views.Military.Binding
{
    using Assets.Core.Views.UnityUI.Bindings;
    using Assets.Mobile.Views.Base.Misc;

    public class UUITowerSkinLoadingBinding : UUIMapSkinLoadingBinding
    {
        protected override void ApplyNewValue(string newValue)
        {
            base.ApplyNewValue(TowerSkinNameHelper.Instance.GetSpriteName(newValue));
        }
    }
}
