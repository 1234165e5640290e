/*
 * Handles the support and rating actions: it opens the support form and FAQ pages in the browser,
 * opens the store page, and decides when to show the app-rating popup. The rating state lives in
 * three local settings keys: the date the popup was last shown, a count of negative answers, and
 * an opt-out flag. TryShowReviewAlert checks IsNeedToShowRateDialog and then starts a one-shot
 * 5-second timer. A scene load before the timer fires cancels that showing. When the timer fires
 * normally, the shown date is saved and the popup is opened on the main thread.
 */
using System;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.CommonTimer;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Settings;
using Assets.Core.Dependencies.Threads;
using Assets.Core.Dependencies.Web;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using KayakoRestApi.Utilities;
using UnityEngine;

namespace Assets.Core.ViewModel.Common.Support
{
    public class SupportManager
    {
        /// <summary>
        /// Keys in AppModel.Settings.Local. IsNeedToShowRateDialog reads them, and the timer
        /// callback, IncreaseNegativeResultsCounter and DoNotShowRateAlertAgain write them.
        /// </summary>
        private const string RateDialogShownDateKey = "SupportManager.RateMeDialogShownDate";
        private const string RateMeNegativeDialogResultsCountKey = "SupportManager.RateMeNegativeDialogResultsCount";
        private const string DoNotShowRateMePopupAgainKey = "SupportManager.DoNotShowRateMePopupAgain";

        private const int RateMeDialogTimeoutMs = 5000; // 5 seconds
        private const int RateMeDaysDelayDeforeNextShow = 3;
        private const int RateMeNegativeDialogResultsMaxCount = 3;

        /// <summary>
        /// The logger is named after the declaring type, found through reflection on the static
        /// initializer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The pending one-shot timer, or null when none is pending. A repeated TryShowReviewAlert
        /// restarts this timer instead of creating a second one.
        /// </summary>
        private ITimer _timer;
        /// <summary>
        /// Set by SceneChanged and read by the timer callback, which clears it and skips the popup.
        /// </summary>
        private bool _sceneChanged;

        public void ShowConversation()
        {
            // The localized base URL gets the form path and department id appended. For example,
            // base + "RenderForm/" + id + "?userid=" + socialId + "&name=" + the escaped sector
            // name.
            var url = Localizer.Instance.Localize("common-kayako-ticketsUrl");
            if (AppModel.IsActive)
            {
                url = string.Format("{0}RenderForm/{1}?userid={2}", url, BuildSettingsConfig.KayakoDepartmentId, AppModel.Settings.GameServer.Credentials.UserSocialId);

                // The user object is disposed by the using block, so only the sector name string
                // is kept after it ends.
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    if (!string.IsNullOrEmpty(user.Sector.Name))
                    {
                        // UriEscape keeps spaces or '&' in the sector name from breaking the query
                        // string.
                        url = string.Format("{0}&name={1}", url, Utility.UriEscape(user.Sector.Name));
                    }
                }
            }
            else
            {
                url = string.Format("{0}RenderForm/{1}", url, BuildSettingsConfig.KayakoDepartmentId);
            }

            AppModel.Advertising.Report(EAdvertisingEvent.ConversationShow);
            WebHelper.OpenUrl(url);
        }

        public void ShowFaqSection(string section = null)
        {
            AppModel.Advertising.Report(EAdvertisingEvent.FaqShow);

            var url = Localizer.Instance.Localize("common-kayako-faqUrl");
            WebHelper.OpenUrl(url);
        }

        public void TryShowReviewAlert()
        {
            if (!IsNeedToShowRateDialog()) return;

            // Listens for scene loads so that leaving the scene within the 5-second window cancels
            // the popup.
            if (!_sceneChanged)
            {
                AppViewModel.OnSceneLoaded += SceneChanged;
            }

            if (_timer != null)
            {
                // Due time 5000 ms with period -1 makes the timer fire once more, 5 seconds from
                // now.
                _timer.Change(RateMeDialogTimeoutMs, -1);
            }
            else
            {
                _timer = CommonTimerCreator.Create(o =>
                {
                    if (_timer != null)
                    {
                        // The timer is disposed inside its own callback and nulled, so the next
                        // TryShowReviewAlert creates a fresh one.
                        _timer.Dispose();
                        _timer = null;
                    }

                    if (_sceneChanged)
                    {
                        _sceneChanged = false;
                        return;
                    }

                    MainThread.Enqueue("SupportManager.ShowRateDialogAction", () =>
                    {
                        // The time is stored as the DateTime.ToBinary long in string form.
                        // IsNeedToShowRateDialog parses it back with long.TryParse and
                        // DateTime.FromBinary.
                        AppModel.Settings.Local.SetString(RateDialogShownDateKey, DateTime.Now.ToBinary().ToString());
                        AppModel.Settings.Local.Save();

                        AppViewModel.Alerts.Open(PopupType.AppRatePopup, null);
                    }); // Have to enqueue because platform-specific dialog can be shown only from main thread
                }, null, RateMeDialogTimeoutMs, -1);
            }
        }

        private void SceneChanged()
        {
            _sceneChanged = true;
            AppViewModel.OnSceneLoaded -= SceneChanged;
        }

        public void OpenNativeStore()
        {
            Application.OpenURL(string.Format("market://details?id={0}", AppModel.Settings.AppBundleName));
        }

        public void IncreaseNegativeResultsCounter()
        {
            // Each negative answer adds one. After the third, IsNeedToShowRateDialog returns false
            // once a shown date exists.
            var negativeResultsCount = AppModel.Settings.Local.GetInt(RateMeNegativeDialogResultsCountKey);
            negativeResultsCount++;
            AppModel.Settings.Local.SetInt(RateMeNegativeDialogResultsCountKey, negativeResultsCount);
            AppModel.Settings.Local.Save();
        }

        public void DoNotShowRateAlertAgain()
        {
            AppModel.Settings.Local.SetInt(DoNotShowRateMePopupAgainKey, 1);
            AppModel.Settings.Local.Save();
        }

        /// <summary>
        /// Checks run in order. A popup never shown returns true even if the opt-out or
        /// negative-count keys are set. After that, opt-out and the negative count each block it,
        /// and otherwise at least 3 calendar days must have passed.
        /// </summary>
        private bool IsNeedToShowRateDialog()
        {
            var settings = AppModel.Settings.Local;

            if (!settings.IsExist(RateDialogShownDateKey)) // Rate Me Dialog Has Never Been Shown
            {
                return true;
            }

            // Only whether the key exists matters, not its stored value.
            if (settings.IsExist(DoNotShowRateMePopupAgainKey))
            {
                return false;
            }

            var negativeResultsCount = settings.GetInt(RateMeNegativeDialogResultsCountKey);
            if (negativeResultsCount >= RateMeNegativeDialogResultsMaxCount)
            {
                return false;
            }

            var lastShownDateString = settings.GetString(RateDialogShownDateKey);
            long lastShownDateLong;
            // An unparseable date is overwritten with now and counts as due, so the next check
            // waits 3 days from this moment.
            if (!long.TryParse(lastShownDateString, out lastShownDateLong))
            {
                Log.ErrorFormat("Cannot parse DateTime long from settings\nValue: '{0}'", lastShownDateString);
                settings.SetString(RateDialogShownDateKey, DateTime.Now.ToBinary().ToString());
                settings.Save();
                return true;
            }

            var lastShownDate = DateTime.FromBinary(lastShownDateLong);
            // .Date drops the time of day. Shown on day 10 at 23:00 gives day 13 at midnight, so
            // the popup is due anywhere on day 13, even though only 49 hours have passed.
            var nextShownDate = lastShownDate.AddDays(RateMeDaysDelayDeforeNextShow).Date;
            return DateTime.Now.Date >= nextShownDate;
        }
    }
}
