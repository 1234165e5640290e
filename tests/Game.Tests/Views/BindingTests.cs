using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Bindings.TextBindings;
using Assets.Mobile.Views.Base.Controls.LoadingScene;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// The loading screen: a label bound to its context's status shows the stage of the login.
    /// </summary>
    public class BindingTests
    {
        /// <summary>
        /// The shipped English strings, as AppView.InitLocalizer loads them.
        /// </summary>
        internal static void InitLocalizer()
        {
            var localizer = new LocalizerWrapper();
            localizer.Init("en");
            Localizer.Init(localizer);
        }

        [Fact]
        public void TextBinding_ShowsTheStatus_AndFollowsTheLoginStage()
        {
            MainLoop.Run(() =>
            {
                InitLocalizer();
                var screen = new GameObject("LoadingState");
                screen.AddComponent<LoadingStateView>();
                var label = new GameObject("Status");
                label.transform.SetParent(screen.transform);
                var text = label.AddComponent<Text>();
                label.AddComponent<UUITextBinding>().Path = new BindingPath("ProgressStatus");
                try
                {
                    EngineLoop.Tick(0.02f);
                    Assert.Equal("Starting", text.text);

                    StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.Authenticating);
                    EngineLoop.Tick(0.02f);

                    Assert.Equal("Authenticating", text.text);
                }
                finally
                {
                    Object.DestroyImmediate(screen);
                }
            });
        }
    }
}
