/*
 * Application-level view. It reports whether HD mode is supported, switchable and enabled. It
 * switches scenes after a delay given in seconds and then invokes an onLoaded callback, and it
 * exposes the current SceneId, the bundle manager, the resource manager and the map helper.
 */
using System;
using System.Collections.Generic;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Map;
using Assets.Core.Views.Base.Common.Bundles;
using Assets.Core.Views.Base.Common.Managing.ResourceManaging;
using JetBrains.Annotations;

namespace Assets.Core.Views.Base
{
    public interface IAppView
    {
        bool IsHdModeSupported { get; }

        bool IsHdModeSwitchable { get; }

        bool IsHdModeEnabled { get; }

        /// <summary>
        /// delaySeconds is whole seconds because it is an int.
        /// </summary>
        void SwitchToScene(int delaySeconds, SceneId sceneId, Action onLoaded);
 
        SceneId CurrentScene { get; }

        IBundleManager Bundles { get;}

        IResourceManager ResourceManager { get; }

        IMapHelper MapHelper { get; }

        /// <summary>
        /// [NotNull] tells JetBrains analysis that callers must pass a dictionary.
        /// </summary>
        void InitLocalizer([NotNull] Dictionary<string, string> initialKeysValues);
    }
}
