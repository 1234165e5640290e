/*
 * Delays a ModuleLoader's load in play mode until AppView.IsInited is true, by subscribing to its
 * change event. Outside play mode, or once initialisation is done, it loads at once.
 */
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Managing
{
    public class EarlyModuleLoader : ModuleLoader
    {
        protected override void Load()
        {
            if(Application.isPlaying)
            {
                if(!AppView.IsInited)
                {
                    AppView.IsInited.OnChange += PostponedLoad;
                    return;
                }
            }
            base.Load();
        }

        private void PostponedLoad()
        {
            // Unsubscribes first, so the deferred load runs on a single change notification.
            AppView.IsInited.OnChange -= PostponedLoad;
            base.Load();
        }

        protected override void OnDestroy()
        {
            AppView.IsInited.OnChange -= PostponedLoad;
        }
    }
}
