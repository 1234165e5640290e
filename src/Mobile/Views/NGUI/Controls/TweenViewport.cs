/*
 * Drives a ViewportBalancer from an NGUI tween.
 */
using UnityEngine;
using Assets.Core;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Core.Views.Base.Common.Misc.PropertyAttributes;

namespace Assets.Mobile.Views.NGUI.Controls
{
    /// <summary>
    /// Клиент анимации Viewport'а
    /// </summary>
    [AddComponentMenu("Tween Viewport")]
    public class TweenViewport : UITweener
    {
        /// <summary>
        /// Balancer viewport'а
        /// </summary>
        public ViewportBalancer Balancer;

        /// <summary>
        /// Maps the tween factor from 0..1 to -1..1: a factor of 0 gives -1, 0.5 gives 0 and 1
        /// gives 1.
        /// </summary>
        protected override void OnUpdate(float factor, bool isFinished)
        {
            Balancer.Balance = factor * 2 - 1;
        }
    }
}
