using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Bindings;
using Assets.Core.Views.UnityUI.Bindings.TextBindings;
using Assets.Core.Views.UnityUI.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.Views.Base.Controls.LoadingScene;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Views
{
    /// <summary>
    /// Widgets bound to the contexts of real screens, woken and run by the engine's frames: the
    /// loading screen's status label, a price row in a list, the resources header's button.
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

        /// <summary>
        /// A row of a list: its bindings resolve against the row's data context, under the
        /// master path met on the way, and get the row's context when it is set later; "#1" skips
        /// the row and reaches the screen's context.
        /// </summary>
        [Fact]
        public void Binding_ResolvesAgainstTheNearestDataContextUnderItsMasterPath_OrOneLevelUpWithDepth()
        {
            MainLoop.Run(() =>
            {
                InitLocalizer();
                var screen = new GameObject("LoadingState");
                screen.AddComponent<LoadingStateView>();
                var row = new GameObject("Price");
                row.transform.SetParent(screen.transform);
                var rowContext = row.AddComponent<VariableDataContext>();
                var cell = new GameObject("Money");
                cell.transform.SetParent(row.transform);
                cell.AddComponent<BindingMasterPath>().MasterPath = "Money";
                var money = Label(cell, "Value");
                var status = Label(row, "#1.ProgressStatus");
                try
                {
                    EngineLoop.Tick(0.02f);
                    var price = new ResourcesContext();
                    price.Set(new Resources { Money = 1200 });
                    rowContext.SetContext(price);

                    Assert.Equal("1200", money.text);
                    Assert.Equal("Starting", status.text);
                }
                finally
                {
                    Object.DestroyImmediate(screen);
                }
            });
        }

        /// <summary>
        /// A tap on the header's button calls the context's command (OnExtend toggles the extended
        /// view); a click that ends a drag is a swipe and calls nothing.
        /// </summary>
        [Fact]
        public void Tap_CallsTheBoundCommand_ButAClickEndingADragDoesNot()
        {
            MainLoop.Run(() =>
            {
                var screen = new GameObject("Header");
                var header = new HeaderResourcesContext();
                var button = new GameObject("Extend");
                button.transform.SetParent(screen.transform);
                var trigger = button.AddComponent<UUICustomEventTrigger>();
                button.AddComponent<UUIOnClickBinding>().Path = new BindingPath("OnExtend");
                try
                {
                    screen.AddComponent<VariableDataContext>().SetContext(header);
                    EngineLoop.Tick(0.02f);

                    trigger.OnPointerClick(new PointerEventData());
                    Assert.True(header.IsExtended.Value);

                    trigger.OnPointerClick(new PointerEventData { dragging = true });
                    Assert.True(header.IsExtended.Value);
                }
                finally
                {
                    Object.DestroyImmediate(screen);
                }
            });
        }

        private static Text Label(GameObject parent, string path)
        {
            var label = new GameObject(path);
            label.transform.SetParent(parent.transform);
            var text = label.AddComponent<Text>();
            label.AddComponent<UUITextBinding>().Path = new BindingPath(path);
            return text;
        }
    }
}
