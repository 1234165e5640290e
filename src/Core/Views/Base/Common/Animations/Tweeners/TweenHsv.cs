using Assets.Core.Views.Base.Common.Rendering;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Animations.Tweeners
{
    /// <summary>
    /// Tweens the HSV of the IHsvChangeable on this object; a Play with only an end value starts
    /// from the HSV shown now.
    /// </summary>
    public class TweenHsv : Tweener
    {
        private IHsvChangeable _target;

        private IHsvChangeable Target
        {
            get
            {
                if (_target == null)
                {
                    _target = GetComponent(typeof(IHsvChangeable)) as IHsvChangeable;
                }
                return _target;
            }
        }

        public override void TweenValue(float floatPercentage)
        {
            if (!ValidTarget())
            {
                return;
            }

            Target.SetHsv(Vector3.Lerp(_from, _to, GetEvaluatedValue(floatPercentage)));
        }

        public override bool ValidTarget()
        {
            return Target != null;
        }

        public new void Play(float duration, Vector3 to)
        {
            Play(duration, ValidTarget() ? Target.CurrentHsv : _from, to);
        }
    }
}
