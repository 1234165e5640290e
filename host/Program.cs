// The start: plays the engine's part for the game client, and no more. It builds the startup scene
// (the `_AppView` object with AppView and the managers its serialized fields name) and, when the
// program loads it, the main scene's root view and HUD views; sets the scene list, runs the engine
// stand-in's frame loop and prints what happens: the engine's log, the loading stages the program
// raises and the scenes it switches to. It runs until the program quits, or for the frames or seconds given.
//
// Usage: Host [--port N] [--frames N] [--seconds S] [--fps N]
//   --port N     the auth server's port on 127.0.0.1 (also GAME_AUTH_PORT); by default the address
//                of the shipped build settings (src/Resources/Config/BuildSettings.json)
//   --frames N   stop after N frames;  --seconds S  stop after S seconds;  --fps N  frames a second (30)
//
// The game's types are reached by name, so that the host builds whatever part of the game is in
// the build and says what of the start is missing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    /// <summary>The scenes of the build, by build index (SceneId: Loading, IntroLoading, Main, BattleGround).</summary>
    private static readonly string[] Scenes = { "Loading", "IntroLoading", "Main", "BattleGround" };

    private const string Flavour = "Military";

    private static readonly Stopwatch Clock = Stopwatch.StartNew();
    private static readonly Assembly _game = Assembly.Load("Game");

    public static int Main(string[] args)
    {
        int? port = null, frames = null;
        double? seconds = null;
        int fps = 30;
        var env = Environment.GetEnvironmentVariable("GAME_AUTH_PORT");
        if (!string.IsNullOrEmpty(env)) port = int.Parse(env, CultureInfo.InvariantCulture);
        for (var i = 0; i < args.Length; i++)
        {
            var value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
                case "--frames": frames = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
                case "--seconds": seconds = double.Parse(value, CultureInfo.InvariantCulture); i++; break;
                case "--fps": fps = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
                default:
                    Console.Error.WriteLine("Usage: Host [--port N] [--frames N] [--seconds S] [--fps N]");
                    return 2;
            }
        }

        AppDomain.CurrentDomain.UnhandledException += (s, e) => Print("unhandled", e.ExceptionObject.ToString());
        WatchLog();
        SceneManager.sceneLoaded += (scene, mode) => Print("scene", "loaded " + scene.name + " (" + scene.buildIndex + ")");

        if (BuildStartupScene(port) == null)
            return 1;
        WatchLoadingStages();

        var frame = RunFrames(frames, seconds, fps);

        Print("host", "stopping after " + frame + " frames in scene " + SceneManager.GetActiveScene().name);
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>
    /// The startup scene as the engine has it when the program starts: the application's folders,
    /// the build settings (their auth server on this machine's port when one is given), the scene
    /// list and the `_AppView` object, awake. Null when AppView is not in the build.
    /// </summary>
    public static Component BuildStartupScene(int? port)
    {
        // The engine makes the application's folders before the program starts.
        Directory.CreateDirectory(Application.persistentDataPath);
        Directory.CreateDirectory(Application.temporaryCachePath);

        var authUrl = SetAuthServer(port);
        Print("host", "auth server " + authUrl);

        SceneManager.ScenesInBuild = Scenes;
        SceneManager.sceneLoaded += BuildMainScene;
        Resources.FillPlaceholder = FillPrefab;
        var appView = BuildAppView();
        if (appView != null)
            BuildMainScene(SceneManager.GetActiveScene(), LoadSceneMode.Single);
        return appView;
    }

    /// <summary>
    /// Runs the engine's frame loop, fps frames a second, until the program quits or the frames or
    /// seconds given are over; gives the frames run.
    /// </summary>
    public static int RunFrames(int? frames, double? seconds, int fps)
    {
        var clock = Stopwatch.StartNew();
        var frameTime = 1.0 / fps;
        var frame = 0;
        while (!EngineLoop.QuitRequested)
        {
            if (frames != null && frame >= frames) break;
            if (seconds != null && clock.Elapsed.TotalSeconds >= seconds) break;

            EngineLoop.Tick((float)frameTime);
            frame++;

            var wait = frame * frameTime - clock.Elapsed.TotalSeconds;
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }
        return frame;
    }

    private static void Print(string kind, string text)
    {
        Console.WriteLine("{0,8:0.000} {1,-9} {2}", Clock.Elapsed.TotalSeconds, kind, text);
    }

    private static Type GameType(string fullName)
    {
        var type = _game.GetType(fullName);
        if (type == null)
            Print("host", fullName + " is not in the build (see src/not-built.txt)");
        return type;
    }

    /// <summary>
    /// The build settings are the shipped data file; a port given to the host points their auth
    /// server at it on this machine.
    /// </summary>
    private static string SetAuthServer(int? port)
    {
        var buildSettings = GameType("Assets.Core.Dependencies.Build.BuildSettings");
        var authServers = buildSettings?.GetProperty("AuthSettings")?.GetValue(null);
        var url = authServers?.GetType().GetProperty("Url");
        if (url == null)
            return "(no build settings)";
        if (port != null)
            url.SetValue(authServers, "http://127.0.0.1:" + port + "/auth.ashx");
        return (string)url.GetValue(authServers);
    }

    /// <summary>
    /// The startup scene: `_AppView` holds AppView and the managers its serialized fields name.
    /// </summary>
    private static Component BuildAppView()
    {
        var appViewType = GameType("Assets.Core.Views.Base.AppView");
        if (appViewType == null)
            return null;

        return BuildRoot("_AppView", appViewType);
    }

    /// <summary>
    /// The main scene's HUD: the views that sit in the scene beside its root view and make their
    /// own contexts as they wake (the quest button, the navigation, the notifications, the map's
    /// navigation with the action panel it holds, the header's level and resources).
    /// </summary>
    private static readonly string[] Hud =
    {
        "Assets.Mobile.Views.Military.Controls.MainScene.MilitaryQuestButtonView",
        "Assets.Mobile.Views.Military.Controls.MainScene.MilitaryMainNavigationView",
        "Assets.Mobile.Views.Military.Controls.MainScene.MilitaryNotificationView",
        "Assets.Mobile.Views.Military.Controls.MainScene.MilitaryGlobalMapNavigationView",
        "Assets.Mobile.Views.Base.Controls.UserLevelControl",
        "Assets.Mobile.Views.Base.Controls.HeaderResourcesView"
    };

    /// <summary>
    /// The scene that the program loads, built before the program hears of the load (the engine
    /// wakes a scene's objects first). The main scene's root object holds the flavour's main scene
    /// view; the intro scene, where a login that waits for the user's choice stays, holds the
    /// flavour's intro view (its context's commands continue the login); the loading scene, where
    /// the login's popups open, holds the flavour's loading view (the login's stages and
    /// progress). Each holds the layer manager's root (LayerManagerRoot), blank, which the forms
    /// and popups hang under; the main scene then its HUD views, each on a root object of its own.
    /// </summary>
    private static void BuildMainScene(Scene scene, LoadSceneMode mode)
    {
        var viewType = scene.name == "Main" ? GameType("Assets.Mobile.Views." + Flavour + "." + Flavour + "MainSceneView")
            : GameType("Assets.Mobile.Views." + Flavour + ".Controls.LoadingScene." + Flavour + (scene.name == "IntroLoading" ? "IntroLoadingStateView" : "LoadingStateView"));
        if (viewType != null)
            BuildRoot(viewType.Name, viewType);
        var layersRoot = GameType("Assets.Core.Views.UnityUI.Extensions.Navigation.LayerManagerRoot");
        if (layersRoot != null)
            new GameObject(layersRoot.Name, layersRoot);
        if (scene.name == "Main")
            foreach (var hud in Hud.Select(GameType).Where(t => t != null))
                BuildRoot(hud.Name, hud, true);
    }

    /// <summary>
    /// The prefab that the program loads by path, as its placeholder (an inactive blank object)
    /// comes from the engine stand-in: a form's or popup's holds the view that serves its FormType
    /// or PopupType value (Prefabs/Forms/BuildingInfoForm: MilitaryBuildingInfoForm), filled as
    /// BuildRoot fills a scene's view; the layers' camera holds a Camera; any other stays blank.
    /// </summary>
    public static void FillPrefab(string path, GameObject prefab)
    {
        if (path == "Prefabs/Controls/UICamera")
        {
            prefab.AddComponent<Camera>();
            return;
        }
        Type viewType;
        if (Views.Value.TryGetValue(path, out viewType))
            Fill(prefab, viewType);
    }

    /// <summary>
    /// The views that serve a prefab path, by path (SfmPathBuilder's: the folder and the value's
    /// name, its underscores as slashes): for each FormType and PopupType value, the concrete view
    /// whose Type it is, the flavour's where several serve it.
    /// </summary>
    public static readonly Lazy<Dictionary<string, Type>> Views = new Lazy<Dictionary<string, Type>>(() =>
    {
        var folders = new Dictionary<string, string>
        {
            { "Assets.Core.ViewModel.Common.Navigation.IForm", "Prefabs/Forms/" },
            { "Assets.Core.ViewModel.Common.Navigation.IPopup", "Prefabs/Popups/" }
        };
        var views = new Dictionary<string, Type>();
        foreach (var folder in folders)
        {
            var kind = GameType(folder.Key);
            if (kind == null)
                continue;
            var served = from t in _game.GetTypes()
                         where kind.IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && typeof(Component).IsAssignableFrom(t)
                         let type = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == "Type" && p.PropertyType.IsEnum)
                         where type != null
                         group t by folder.Value + type.GetValue(RuntimeHelpers.GetUninitializedObject(t)).ToString().Replace("_", "/") into g
                         select new { Path = g.Key, View = g.OrderBy(Rank).First() };
            foreach (var view in served)
                views[view.Path] = view.View;
        }
        return views;
    });

    /// <summary>
    /// Which of several views serving one value the program builds: the flavour's, then the
    /// shared ones (its view layer's before the other's), then another flavour's (by its folder or
    /// its name, as the shared folder's NordsSideMissionForm).
    /// </summary>
    private static int Rank(Type view)
    {
        var ns = view.Namespace ?? "";
        if (ns.Contains("." + Flavour)) return 0;
        if (view.Name.StartsWith("Nords") || view.Name.StartsWith("Stormfall")) return 4;
        if (ns.Contains(".UnityUI")) return 1;
        if (ns.Contains(".Base")) return 2;
        if (ns.Contains(".NGUI")) return 3;
        return 4;
    }

    /// <summary>
    /// A root object holding the view; each component its serialized fields name sits on a child
    /// object (with objects, each game object they name too), and the fields are filled, as the
    /// scene file would, before the objects wake.
    /// </summary>
    private static Component BuildRoot(string name, Type viewType, bool objects = false)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var view = Fill(root, viewType, objects);
        root.SetActive(true);
        Print("host", "built " + name + " (" + viewType.FullName + ")");
        return view;
    }

    /// <summary>
    /// Adds the view to the inactive object and a blank child component for each component its
    /// serialized fields name (with objects, a blank child object for each game object they name).
    /// </summary>
    private static Component Fill(GameObject root, Type viewType, bool objects = false)
    {
        var view = root.AddComponent(viewType);

        for (var t = viewType; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (objects && field.FieldType == typeof(GameObject) && (field.IsPublic || field.IsDefined(typeof(SerializeField))))
                {
                    var blank = new GameObject(field.Name);
                    blank.transform.SetParent(root.transform);
                    field.SetValue(view, blank);
                    continue;
                }
                if (!typeof(Component).IsAssignableFrom(field.FieldType) || !(field.IsPublic || field.IsDefined(typeof(SerializeField))))
                    continue;
                var type = Concrete(field.FieldType);
                if (type == null)
                {
                    Print("host", "no component for " + viewType.Name + "." + field.Name + " (" + field.FieldType.Name + ")");
                    continue;
                }
                var child = new GameObject(type.Name);
                child.transform.SetParent(root.transform);
                var component = child.AddComponent(type);
                field.SetValue(view, component);
                Print("host", viewType.Name + "." + field.Name + " = " + type.FullName);
                SetBlankAssets(component);
            }
        }
        return view;
    }

    /// <summary>
    /// The assets a manager's serialized fields name in the scene (an audio mixer...), each a blank
    /// one of its type.
    /// </summary>
    private static void SetBlankAssets(Component component)
    {
        for (var t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var type = field.FieldType;
                if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)
                        || type.IsAbstract || !(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(component) != null)
                    continue;
                field.SetValue(component, Activator.CreateInstance(type, true));
                Print("host", t.Name + "." + field.Name + " = a blank " + type.Name);
            }
        }
    }

    /// <summary>
    /// The type itself, or for an abstract one its one concrete kind in the game (the flavour's
    /// when there are several).
    /// </summary>
    private static Type Concrete(Type type)
    {
        if (!type.IsAbstract)
            return type;
        var kinds = _game.GetTypes().Where(t => !t.IsAbstract && type.IsAssignableFrom(t)).ToList();
        return kinds.Count == 1 ? kinds[0] : kinds.FirstOrDefault(t => t.Namespace != null && t.Namespace.Contains("." + Flavour));
    }

    /// <summary>
    /// The program's own log: each line UnityLogger leaves (UnityLogger.LogAdded), printed without
    /// its time and the call stack it carries for warnings and errors.
    /// </summary>
    private static void WatchLog()
    {
        var logAdded = GameType("Assets.Core.Dependencies.Logging.UnityLogger")?.GetEvent("LogAdded");
        if (logAdded == null)
            return;
        Action<string> print = line =>
        {
            var stack = line.IndexOf(Environment.NewLine + Environment.NewLine + "Logged", StringComparison.Ordinal);
            if (stack >= 0) line = line.Substring(0, stack);
            var header = line.IndexOf(" - ", StringComparison.Ordinal);
            Print("log", (header >= 0 ? line.Substring(header + 3) : line).TrimEnd().Replace(Environment.NewLine, " "));
        };
        logAdded.AddEventHandler(null, print);
    }

    /// <summary>
    /// The loading stages (GlobalEventGameLoadingProgress), printed by name as the program raises
    /// them; they are what its loading screen shows.
    /// </summary>
    private static void WatchLoadingStages()
    {
        var stage = GameType("Assets.Core.Model.Common.GlobalEventGameLoadingProgress");
        var events = GameType("Assets.Core.Model.Common.Events.StaticEvent");
        var subscribe = events?.GetMethod("SubscribeSync");
        if (stage == null || subscribe == null)
            return;
        typeof(Program).GetMethod(nameof(Watch), BindingFlags.NonPublic | BindingFlags.Static)
            .MakeGenericMethod(stage).Invoke(null, new object[] { subscribe.MakeGenericMethod(stage) });
    }

    private static void Watch<TStage>(MethodInfo subscribe)
    {
        var names = typeof(TStage).GetFields(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(f => f.GetValue(null), f => f.Name);
        Action<TStage> print = s => Print("loading", names.TryGetValue(s, out var name) ? name : "?");
        subscribe.Invoke(null, new object[] { "Host", print });
    }
}
