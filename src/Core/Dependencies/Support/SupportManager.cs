/*
 * Opens support pages and schedules the app-rating popup. Support and FAQ URLs come from localized
 * strings, get an advertising event reported, and open in the browser. TryShowReviewAlert checks
 * stored state in AppModel.Settings.Local, then arms a one-shot timer. When the timer fires and no
 * scene load happened meanwhile, the main thread records the show time and opens the popup. The
 * other public methods update the stored counters and flags that IsNeedToShowRateDialog reads.
 */
using System;
using System.Threading;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.ViewModel;
using KayakoRestApi.Utilities;
using UnityEngine;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Dependencies.Build;
using Assets.Core.Model.Common.Events;

namespace Assets.Core.Dependencies.Support
{
    public class SupportManager
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        private const string RateDialogShownDateKey = "SupportManager.RateMeDialogShownDate";
        private const string RateMeNegativeDialogResultsCountKey = "SupportManager.RateMeNegativeDialogResultsCount";
        private const string DoNotShowRateMePopupAgainKey = "SupportManager.DoNotShowRateMePopupAgain";

        /// <summary>
        /// Delay between TryShowReviewAlert and the popup. A repeated call during the delay
        /// restarts it.
        /// </summary>
        private const int RateMeDialogTimeoutMs = 5000;
        private const int RateMeDaysDelayDeforeNextShow = 3;
        private const int RateMeNegativeDialogResultsMaxCount = 3;

        /// <summary>
        /// The single pending popup timer. Its own callback disposes it and sets it to null, so the
        /// next request creates a new one.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Set when a scene loads during the delay. The timer callback then skips the popup and
        /// clears the flag.
        /// </summary>
        private bool _sceneChanged = false;

		public void ShowConversation()
		{
			string departmentUrl = Localizer.Instance.Localize("common-kayako-ticketsUrl");

			// With an active model the ticket form URL carries the user's social id and, if
			// present, the escaped sector name. Example: base B, department 7, id 42, sector "A B"
			// gives B + "RenderForm/7?userid=42&name=" followed by the escaped "A B".
			if (AppModel.IsActive)
            {
                departmentUrl = string.Format("{0}RenderForm/{1}?userid={2}", 
					departmentUrl, 
                    BuildSettings.KayakoDepartmentId, 
                    AppModel.Settings.GameServer.Credentials.UserSocialId);

                // The user object is disposed as soon as the sector name has been read.
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    if (!string.IsNullOrEmpty(user.Sector.Name))
                    {
                        departmentUrl = string.Format("{0}&name={1}", departmentUrl, KayakoRestApi.Utilities.Utility.UriEscape(user.Sector.Name));
                    }
                }
            }
            else
            {
                departmentUrl = string.Format("{0}RenderForm/{1}", 
					departmentUrl, 
                    BuildSettings.KayakoDepartmentId);
            }

            AppModel.Advertising.Report(EAdvertisingEvent.ConversationShow);
            Application.OpenURL(departmentUrl);
        }

		public void ShowFaqSection(string section = null)
		{
			AppModel.Advertising.Report(EAdvertisingEvent.FaqShow);
			var faqSection = Localizer.Instance.Localize("common-kayako-faqUrl");
			Application.OpenURL(faqSection);
		}

        /// <summary>
        /// Several requests during the delay share one timer. Example: calls at 0 ms and 3000 ms
        /// show the popup at about 8000 ms, not 5000 ms.
        /// </summary>
        public void TryShowReviewAlert()
        {
            if(!IsNeedToShowRateDialog())
                return;
            
            // Subscribes only while no scene change is pending. SceneChanged unsubscribes itself,
            // so each load handles one arming.
            if (!_sceneChanged)
                AppViewModel.OnSceneLoaded += SceneChanged;
            
            if (_timer != null)
            {
                _timer.Change(RateMeDialogTimeoutMs, Timeout.Infinite);
                return;
            }

            // The callback runs on a thread-pool thread, so settings and UI work are queued to the
            // main thread.
            _timer = new Timer(o =>
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                if(_sceneChanged)
                {
                    _sceneChanged = false;
                    return;
                }

                AppModel.MainThread.EventQueue.Enqueue("SupportManager.ShowRateDialogAction", () =>
                {
                    // The show time is stored as DateTime.ToBinary text, which
                    // IsNeedToShowRateDialog parses back with long.TryParse.
                    AppModel.Settings.Local.SetString(RateDialogShownDateKey, DateTime.Now.ToBinary().ToString());
                    AppModel.Settings.Local.Save();
                    AppViewModel.Alerts.Open(PopupType.AppRatePopup);
                });
            },
            null, RateMeDialogTimeoutMs, Timeout.Infinite);
        }

        void SceneChanged()
        {
            _sceneChanged = true;
            AppViewModel.OnSceneLoaded -= SceneChanged;
        }

        public void OpenNativeStore()
        {
            Application.OpenURL(string.Format("market://details?id={0}", AppModel.Settings.AppBundleName));
        }

        /// <summary>
        /// A missing value is read by GetInt and incremented. Once the count reaches 3,
        /// IsNeedToShowRateDialog returns false.
        /// </summary>
        public void IncreaseNegativeResultsCounter()
        {
            int negativeResultsCount = AppModel.Settings.Local.GetInt(RateMeNegativeDialogResultsCountKey);
            negativeResultsCount++;
            AppModel.Settings.Local.SetInt(RateMeNegativeDialogResultsCountKey, negativeResultsCount);
            AppModel.Settings.Local.Save();
        }

        /// <summary>
        /// Only the presence of this key is checked, not its value.
        /// </summary>
        public void DoNotShowRateAlertAgain()
        {
            AppModel.Settings.Local.SetInt(DoNotShowRateMePopupAgainKey, 1);
            AppModel.Settings.Local.Save();
        }

        /// <summary>
        /// The order of checks matters: with no stored show date the answer is true before the
        /// opt-out or counter is read. An unparseable date is logged and replaced with now, and the
        /// answer is still true. Otherwise the popup becomes due on the calendar day three days
        /// after it was shown. Example: shown Monday 23:00, due from Thursday 00:00.
        /// </summary>
        private bool IsNeedToShowRateDialog()
        {
            LocalSettings LocalSettings = AppModel.Settings.Local;

            if (!LocalSettings.IsExist(RateDialogShownDateKey))
                return true;

            if (LocalSettings.IsExist(DoNotShowRateMePopupAgainKey))
                return false;

            int negativeResultsCount = LocalSettings.GetInt(RateMeNegativeDialogResultsCountKey);
            if (negativeResultsCount >= RateMeNegativeDialogResultsMaxCount)
                return false;

            string dateString = LocalSettings.GetString(RateDialogShownDateKey);
            long dateBinary;

            if(!long.TryParse(dateString, out dateBinary))
            {
                Log.ErrorFormat("Cannot parse DateTime long from settings\nValue: '{0}'", dateString);
                LocalSettings.SetString(RateDialogShownDateKey, DateTime.Now.ToBinary().ToString());
                LocalSettings.Save();

                return true;
            }

            var date = DateTime.FromBinary(dateBinary).AddDays(RateMeDaysDelayDeforeNextShow).Date;

            return DateTime.Now.Date >= date;
        }
    }
}
