/*
 * Changes HSV, held as a Vector3, either at once or from one value to another over a duration
 * shaped by an AnimationCurve. It can also reset and report the current value.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Rendering
{
    public interface IHsvChangeable
    {
        Vector3 CurrentHsv { get; }

        void SetHsv(Vector3 from, Vector3 to, float duration, AnimationCurve curve);
        void SetHsv(Vector3 value);

        void ResetHsv();

        /// <summary>
        /// Reports whether the implementer has its own tweener.
        /// </summary>
        bool IsHaveOwnTweener { get; }
    }
}
