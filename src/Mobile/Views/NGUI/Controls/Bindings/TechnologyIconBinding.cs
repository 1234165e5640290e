/*
 * Content icon binding whose sprite names follow "t_<id>"; the template is assigned before the
 * base OnAwake runs.
 */
namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using UnityEngine;

    /// <summary>
    /// The technology icon binding.
    /// </summary>
    /// 
    [AddComponentMenu("Braredex/Bindings/Game/Technology Icon Binding")]
    public class TechnologyIconBinding : BaseContentIconBinding
    {
        protected override void OnAwake()
        {
            this.Template = "t_{0}";

            base.OnAwake();
        }
    }
}
