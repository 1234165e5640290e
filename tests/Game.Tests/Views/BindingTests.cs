using System.Linq;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Localization;
using Resources = Assets.Core.Model.Gameplay.Common.Resources;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Bindings.Collections;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Bindings;
using Assets.Core.Views.UnityUI.Bindings.TextBindings;
using Assets.Core.Views.UnityUI.Common;
using Assets.Core.Views.UnityUI.Common.Cameras;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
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
        /// A label that picks its format by an index: with no index property at its path, it shows
        /// the value as a plain label does.
        /// </summary>
        [Fact]
        public void MultiFormatTextBinding_WithoutAnIndex_ShowsTheValue()
        {
            MainLoop.Run(() =>
            {
                InitLocalizer();
                var screen = new GameObject("LoadingState");
                screen.AddComponent<LoadingStateView>();
                var label = new GameObject("Status");
                label.transform.SetParent(screen.transform);
                var text = label.AddComponent<Text>();
                var binding = label.AddComponent<UUITextBindingWithMultiFormat>();
                binding.Path = new BindingPath("ProgressStatus");
                binding.FormatIndex = new BindingPath("StatusFormat");
                binding.Formats.Add("{0}...");
                try
                {
                    EngineLoop.Tick(0.02f);
                    Assert.Equal("Starting", text.text);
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

        /// <summary>
        /// A drop-down's list: one row per choice, made from the template, and rows taken out when
        /// the choices shrink.
        /// </summary>
        [Fact]
        public void ListBinding_ShowsARowPerItem_AndFollowsTheList()
        {
            MainLoop.Run(() =>
            {
                var screen = new GameObject("Filter");
                var template = new GameObject("Row");
                Label(template, "TextValue");
                var list = new GameObject("List");
                list.transform.SetParent(screen.transform);
                var rows = list.AddComponent<ContextListBinding>();
                rows.Template = template;
                rows.Path = new BindingPath("DropDownList");
                var filter = new DropDownContext();
                try
                {
                    screen.AddComponent<VariableDataContext>().SetContext(filter);
                    EngineLoop.Tick(0.02f);
                    filter.Set(new[] { "All", "Friends", "Enemies" }, 0, false);

                    Assert.Equal(new[] { "All", "Friends", "Enemies" }, Shown(list));

                    filter.Set(new[] { "All", "Friends" }, 0, false);
                    Assert.Equal(new[] { "All", "Friends" }, Shown(list));
                }
                finally
                {
                    Object.DestroyImmediate(screen);
                    Object.DestroyImmediate(template);
                }
            });
        }

        /// <summary>
        /// A lazy list (both copies, the shared one and the UnityUI one) makes a row a frame; the
        /// list cleared while rows still wait leaves none of them.
        /// </summary>
        [Fact]
        public void LazyListBinding_ClearedWhileRowsWait_ShowsNoRow()
        {
            foreach (var type in new[] { typeof(LazyContextListBinding), typeof(Assets.Mobile.Views.UnityUI.Bindings.LazyContextListBinding) })
                MainLoop.Run(() =>
                {
                    var screen = new GameObject("Filter");
                    var template = new GameObject("Row", typeof(RectTransform));
                    Label(template, "TextValue");
                    var list = LazyList(screen, template, type);
                    var filter = new DropDownContext();
                    try
                    {
                        screen.AddComponent<VariableDataContext>().SetContext(filter);
                        EngineLoop.Tick(0.02f);
                        filter.Set(new[] { "All", "Friends", "Enemies" }, 0, false);
                        Assert.Equal(new[] { "All" }, Shown(list)); // the others wait for the next frames

                        filter.DropDownList.Clear();
                        for (var frame = 0; frame < 4; frame++)
                            EngineLoop.Tick(0.02f);
                        Assert.Empty(Shown(list));
                    }
                    finally
                    {
                        Object.DestroyImmediate(screen);
                        Object.DestroyImmediate(template);
                    }
                });
        }

        /// <summary>
        /// A lazy list whose screen takes another context while rows still wait shows that
        /// context's rows alone.
        /// </summary>
        [Fact]
        public void LazyListBinding_GivenAnotherContextWhileRowsWait_ShowsItsRowsAlone()
        {
            foreach (var type in new[] { typeof(LazyContextListBinding), typeof(Assets.Mobile.Views.UnityUI.Bindings.LazyContextListBinding) })
                MainLoop.Run(() =>
                {
                    var screen = new GameObject("Filter");
                    var template = new GameObject("Row", typeof(RectTransform));
                    Label(template, "TextValue");
                    var list = LazyList(screen, template, type);
                    var filter = new DropDownContext();
                    var other = new DropDownContext();
                    other.Set(new[] { "Mine" }, 0, false);
                    try
                    {
                        var data = screen.AddComponent<VariableDataContext>();
                        data.SetContext(filter);
                        EngineLoop.Tick(0.02f);
                        filter.Set(new[] { "All", "Friends", "Enemies" }, 0, false);

                        data.SetContext(other);
                        for (var frame = 0; frame < 6; frame++)
                            EngineLoop.Tick(0.02f);
                        Assert.Equal(new[] { "Mine" }, Shown(list));
                    }
                    finally
                    {
                        Object.DestroyImmediate(screen);
                        Object.DestroyImmediate(template);
                    }
                });
        }

        /// <summary>
        /// A lazy list under the screen, near its camera's edge whatever the rows' places, so that
        /// it makes a row every other frame.
        /// </summary>
        private static GameObject LazyList(GameObject screen, GameObject template, System.Type type)
        {
            var list = new GameObject("List", typeof(RectTransform), typeof(Camera), typeof(UUIDragCamera));
            list.transform.SetParent(screen.transform);
            list.GetComponent<UUIDragCamera>().Camera = list.GetComponent<Camera>();
            var rows = (ContextListBinding)list.AddComponent(type);
            rows.Template = template;
            rows.Path = new BindingPath("DropDownList");
            type.GetField("ContainerTarget").SetValue(rows, list);
            type.GetField("MinDistance").SetValue(rows, float.PositiveInfinity);
            return list;
        }

        private static string[] Shown(GameObject list)
        {
            return list.GetComponentsInChildren<Text>().Select(t => t.text).ToArray();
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
