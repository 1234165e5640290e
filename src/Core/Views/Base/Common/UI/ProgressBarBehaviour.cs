/*
 * Abstract MonoBehaviour base whose abstract Value implements IProgressBar for component-based
 * progress bars.
 */
namespace Assets.Core.Views.Base.Common.UI
{
    using UnityEngine;

    public abstract class ProgressBarBehaviour : MonoBehaviour, IProgressBar
    {
        public abstract float Value { get; set; }
    }
}
