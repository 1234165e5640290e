/*
 * On start, takes the UIRoot on this object if none is assigned and, when one is found, asks the
 * AppView singleton's settings to update the screen settings.
 */
using Assets.Core.Views.Base;
using Assets.Core.Views.Base.Common.Managing;
using Assets.Core.Views.Base.Common.Misc;

using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions
{
    [RequireComponent(typeof(UIRoot))]
    public class UIRootTuner : InstantiateInitBehaviour
    {
        public UIRoot Root;

        protected override void OnStarting()
        {
            if (Root == null)
            {
                Root = GetComponent<UIRoot>();
            }

            if (Root != null)
            {
                SingletonBehavior<AppView>.Instance.Settings.UpdateScreenSettings();
            }


        }
    }
}
