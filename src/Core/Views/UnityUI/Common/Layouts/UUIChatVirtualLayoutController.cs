/*
 * Overrides the virtual layout's camera reset so that it only clears the started flag and then
 * ends at once.
 */
#region usings

using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

#endregion

namespace Assets.Core.Views.UnityUI.Common.Layouts
{
    public class UUIChatVirtualLayoutController : UUIVirtualLayoutController
    {
        protected override IEnumerator ResetCameraPosition()
        {
            _resetCameraStarted = false;
            yield break;
        }
    }
}
