/*
 * Maps gentle enable and disable onto the Context of an assigned BaseView.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class ContextGentlyDisabler : MonoBehaviour, IGentlyDisabler
    {
        public BaseView TargetView;

        public bool GentlyDisabled { get; private set; }

        public void EnableGently()
        {
            // The flag check turns a repeated call into a no-op, so Context.Enable and
            // Context.Disable are not sent twice in a row. The flag still changes when TargetView
            // is unset.
            if (GentlyDisabled)
            {
                GentlyDisabled = false;

                if (TargetView)
                {
                    TargetView.Context.Enable();
                }
            }
        }

        public void DisableGently()
        {
            if (!GentlyDisabled)
            {
                GentlyDisabled = true;

                if (TargetView)
                {
                    TargetView.Context.Disable();
                }
            }
        }
    }
}
