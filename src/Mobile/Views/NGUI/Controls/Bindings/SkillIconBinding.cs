/*
 * Content icon binding whose sprite names follow "s_<id>"; the template is assigned before the
 * base OnAwake runs.
 */
namespace Assets.Mobile.Views.NGUI.Controls.Bindings
{
    using UnityEngine;

    /// <summary>
    /// The SkillIconBinding binding.
    /// </summary>
    /// 
    [AddComponentMenu("Braredex/Bindings/Game/Skill Icon Binding")]
    public class SkillIconBinding : BaseContentIconBinding
    {
        protected override void OnAwake()
        {
            this.Template = "s_{0}";

            base.OnAwake();
        }
    }
}
