using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.UI.Activity
{
    /// <summary>
    /// Shows or hides another object, Target, by the bound value.
    /// </summary>
    public class ActivityExternalBinding : BooleanBinding
    {
        public GameObject Target;

        protected GameObject ActivityTarget
        {
            get { return Target; }
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (ActivityTarget != null)
            {
                ActivityTarget.SetActive(newValue);
            }
        }
    }
}
