/*
 * Backs a debug popup whose buttons are built by reflection. Each public method of the runtime
 * type marked with UIMethod becomes a DevelopmentButtonContext that holds the method name, a
 * caption and this context. Enabling also fills a server drop-down from BuildSettings.AuthSettings
 * and subscribes to its selection, and OnDisabled removes that subscription. The marked methods
 * are one-shot debug actions: they open popups, set debug command behavior in AppModel.Debug, fire
 * analytics events, process deep links, and raise managed or Java exceptions on purpose.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Advertising.Adjust;
using Assets.Core.Dependencies.Advertising.Firebase;
using Assets.Core.Dependencies.Advertising.GoogleAnalytics;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Popups
{
    /// <summary>
    /// Marks a method for a button in DevelopmentPopupContext. OnEnabled uses Text as the caption
    /// only when it is non-empty and otherwise shows the method name.
    /// </summary>
    public class UIMethod : Attribute
    {
        /// <summary>
        /// Button text. If not setted then name of method will be visible.
        /// </summary>
        public string Text { get; set; }
    }

    public class DevelopmentPopupContext : PopupContext
    {
        /// <summary>
        /// This static helper is shared by all instances, and the MakeJava methods call static
        /// methods by name on the class it is constructed with.
        /// </summary>
        private static readonly AndroidCallsHelper AndroidHelper =
            new AndroidCallsHelper("com.crittercism.unity.Tests");

        /// <summary>
        /// The logger is named after the declaring type. In a static field initializer
        /// GetCurrentMethod is the type initializer, so DeclaringType resolves to
        /// DevelopmentPopupContext.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Refilled on every enable, with one entry for each marked method.
        /// </summary>
        public readonly ContextList<DevelopmentButtonContext> Buttons = new ContextList<DevelopmentButtonContext>();
        public readonly DropDownContext ServerDropDown = new DropDownContext();

        protected override void OnEnabled()
        {
            // GetMethods returns only public methods, including inherited ones, so a marked
            // non-public method gets no button. IsDefined also finds the attribute on a base
            // method that has been overridden.
            Buttons.Set(GetType().GetMethods()
                .Where(method => Attribute.IsDefined(method, typeof (UIMethod)))
                .Select(method =>
                {
                    var text = method.Name;
                    var name = method.Name;
                    // The caption falls back to the method name. For example, [UIMethod] on
                    // TestFirebase gives "TestFirebase", while [UIMethod(Text = "Process
                    // deeplink")] on CallDeepLink gives "Process deeplink".
                    var atr = method.GetCustomAttributes(true).OfType<UIMethod>().FirstOrDefault();
                    if (atr != null && !string.IsNullOrEmpty(atr.Text))
                    {
                        text = atr.Text;
                    }
                    return new DevelopmentButtonContext.State {Name = name, Text = text, Obj = this};
                }));

            var source = BuildSettings.AuthSettings.ServerNames;
            // Preselects the current server index. OnItemSelected compares against the same index,
            // so choosing it again is ignored.
            ServerDropDown.Set(source, BuildSettings.AuthSettings.CurrentIndex, false, true);
            // The handler is added on each enable and removed in OnDisabled. Without that pairing,
            // every reopen would add another handler and ask the restart question more than once.
            ServerDropDown.OnItemSelected += OnItemSelected;
        }

        protected override void OnDisabled()
        {
            ServerDropDown.OnItemSelected -= OnItemSelected;
        }

        private void OnItemSelected()
        {
            if (BuildSettings.AuthSettings.CurrentIndex == ServerDropDown.Index)
            {
                return;
            }

            // A different server is applied only after the user confirms, and ChangeAuthServer
            // receives the drop-down index.
            AppViewModel
                .Dialogs
                .OpenMessageBox("Apply changes and restart game?",
                    DialogResult.Yes | DialogResult.No,
                    true,
                    result =>
                    {
                        // Index is read when the user answers, not when the item was chosen.
                        // Nothing here moves the drop-down back when the answer is No.
                        if (result == DialogResult.Yes)
                        {
                            AppViewModel.Config.ChangeAuthServer(ServerDropDown.Index);
                        }
                    });
        }

        [UIMethod(Text = "Open Join Academy Popup")]
        public void OpenHellGates()
        {
            // Opens the new popup before closing this one, which is the reverse of the order used
            // in IntroductionClanPopup.
            AppViewModel.Popups.Open(PopupType.JoinAcademyPopup);    
            Close(true);
        }

        [UIMethod(Text = "Process deeplink")]
        public void CallDeepLink(string url)
        {
            // The launch data is tied to the cluster of the current game server, so the URL is
            // processed for that cluster.
            int serverId = AppModel.Settings.GameServer.Cluster.Id;
            var data = new Core.Model.Gameplay.DeepLinking.LaunchData {Url = url, ServerId = serverId};
            AppModel.Launch.ProcessLaunchParams(data);
            Close(true);
         }

        [UIMethod]
        public void ReplaceAllianceCity()
        {
            AppViewModel<MainSceneManager>.Impl.OpenMap(BaseGlobalMapContext.AllianceCityStates.Replace);
        }

        [UIMethod]
        public void SetPauseForNextCommand()
        {
            AppModel.Debug.SetPauseForNextCommand();
        }
        [UIMethod]
        public void SetPauseAndErrorForNextCommand()
        {
            AppModel.Debug.SetPauseAndErrorForNextCommand();
        }
        [UIMethod]
        public void SkipNextPurchaseValidation()
        {
            AppModel.Debug.SetSkipNextPurchaseValidation();
        }
        [UIMethod]
        public void ToggleAllCommandPause()
        {
            AppModel.Debug.ToggleAllCommandsPause();
        }

        [UIMethod]
        public void ClientLogicCode(string text)
        {
            int value;
            // Input is checked in two steps, each with its own message box. "abc" fails parsing, a
            // number that is not an ErrorCode member fails the second check, and only a defined
            // code reaches SetNextLogicException.
            if (!int.TryParse(text, out value))
            {
                AppViewModel.Dialogs.OpenMessageBox("Введите цифру!",
                    DialogResult.Ok, true, null);
                return;
            }

            if (!Enum.IsDefined(typeof(ErrorCode), value))
            {
                AppViewModel.Dialogs.OpenMessageBox("Введите правильный код ошибки!",
                    DialogResult.Ok, true, null);
                return;
            }
            AppModel.Debug.SetNextLogicException((ErrorCode)value);
        }

        [UIMethod]
        public void TestGoogleAnalytics()
        {
            GoogleAnalytics.LogEvent("main", "TestGoogleAnalytics", "test", 0);
        }

        [UIMethod]
        public void TestFirebase()
        {
            Firebase.TrackEvent("TestEvent");
        }

        [UIMethod]
        public void SendAdjustEvent(string eventName)
        {
            try
            {
                // Parsing ignores case, and Enum.Parse also accepts a numeric string even when no
                // member has that value.
                var type = (EAdvertisingEvent)Enum.Parse(typeof(EAdvertisingEvent), eventName, true);

                var token = AdvertisingManager.GetTokenForAdjustEvent(type);

                AdjustPlugin.TrackEvent(token);
            }
            catch
            {
                // Any exception in the try block lands here, whether it comes from a null or
                // unknown name, the token lookup or tracking, and all of them show the same
                // not-found text.
                AppViewModel.Dialogs.OpenMessageBox(
                    string.Format("Cannot find advertising event with name: '{0}'.", eventName),
                    DialogResult.Ok,
                    true,
                    null);
            }
        }

        [UIMethod()]
        public void IntroductionClanPopup()
        {
            // Closes this popup before opening the next one; ForceLogin and RateUs do the same.
            Close(true);
            AppViewModel.Popups.Open(PopupType.IntroductionClanPopup);
        }

        [UIMethod()]
        public void ForceLogin()
        {
            Close(true);
            // This one and RateUs open through AppViewModel.Alerts rather than
            // AppViewModel.Popups.
            AppViewModel.Alerts.Open(PopupType.ForceLoginPopup);
        }

        [UIMethod()]
        public void RateUs()
        {
            Close(true);
            AppViewModel.Alerts.Open(PopupType.AppRatePopup);
        }

        [UIMethod()]
        public void CallAllianceAchievementBonusReceived()
        {
            // The notification is raised while the guard is held, and the guard is disposed when
            // the using block ends.
            using (var guard = AppModel.EditUserOrUseCurrent())
            {
                var storage = guard.Stats.AllianceAchievements;
                // Replays the last stored alliance achievement, and falls back to BandOfBrothers
                // when none is stored.
                var info = storage.LastOrDefault();
                guard.Notifications.AllianceAchievementBonusReceived(info == null
                    ? AllianceAchievementTypeId.BandOfBrothers
                    : info.TypeId);
            }
        }

        [UIMethod()]
        public void ForceGcCollection()
        {
            // Logs the generation-0 collection count around a forced full collection, so the
            // second number should be at least one higher.
            Debug.Log("CollectionCount in 0 generation: " + GC.CollectionCount(0));
            GC.Collect();
            Debug.Log("CollectionCount after collect in 0 generation: " + GC.CollectionCount(0));
        }

        [UIMethod()]
        public void MakeUnityException()
        {
            try
            {
                // Writing index 10 of a one-element array throws IndexOutOfRangeException, which
                // is caught and logged as an error.
                var a = new[] { 1 };
                a[10] = 1;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        [UIMethod()]
        public void MakeUnityUnhandledException()
        {
            // The same out-of-range write without a catch, so the exception leaves the method
            // unhandled.
            var a = new[] { 1 };
            a[10] = 1;
        }

        [UIMethod()]
        public void MakeUnityNullRefException()
        {
            // Calling ToUpper on a null string throws NullReferenceException.
            string a = null;
            a.ToUpper();
        }

        [UIMethod()]
        public void MakeJavaException()
        {
            // Each of the MakeJava methods calls a named static Java method with no arguments
            // through AndroidHelper.
            AndroidHelper.CallStaticMethod("MakeJavaException");
        }

        [UIMethod()]
        public void MakeJavaNullRef()
        {
            AndroidHelper.CallStaticMethod("MakeJavaNullRef");
        }

        [UIMethod()]
        public void MakeJavaCrash()
        {
            AndroidHelper.CallStaticMethod("MakeJavaCrash");
        }
    }
}
