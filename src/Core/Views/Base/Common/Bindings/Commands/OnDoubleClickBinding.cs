/*
 * Invokes the bound command when two taps come less than Duration milliseconds apart, measured in
 * unscaled real time.
 */
using UnityEngine;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Views.Base.Common.Bindings.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Commands
{
    public class OnDoubleClickBinding : CommandBinding
    {
        public float Duration = 0.4f * 1000f; //in ms
        private float _tappedTime;

        public virtual void OnClick()
        {
            // For example, taps at 1.0 s and 1.3 s are 300 ms apart, under the default 400, so the
            // command runs.
            var timeSinceLastTap = (Time.realtimeSinceStartup - _tappedTime) * 1000f; //ms

            if (timeSinceLastTap < Duration)
            {
                InvokeCommand();
            }

            _tappedTime = Time.realtimeSinceStartup;
        }
    }
}
