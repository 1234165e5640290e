/*
 * Backs the help page of the settings screen. Initialize completes the open-help client quest and
 * shows each community link only when its localized URL key resolves to a non-empty string. It
 * also starts loading the support FAQ in the device's language. Subscribe enables the support
 * reply-count and purchases-change events, and Refresh reads the unread reply count and the
 * pending-payments flag. The click handlers report advertising and analytics events around opening
 * a form, a native app or a browser URL, though some of them report only on one path.
 */
using Assets.Core.Dependencies;
using Assets.Core.Dependencies.Kayako;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Analytics.Data;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Core.Views;
using Assets.Core.Views.Base;
using Assets.Core.ViewModel.Common.Support;

namespace Assets.Mobile.ViewModel.Base.Forms.Settings
{
    public class HelpContext : RefreshableContext
    {
        /// <summary>
        /// Assigned only in Initialize, and only when AppView.Video reports it is available;
        /// otherwise the property keeps its initial value.
        /// </summary>
        public readonly StringProperty LearningVideoYoutubeId = new StringProperty();
        public readonly BoolProperty IsForumEnabled = new BoolProperty();
        public readonly BoolProperty IsFacebookGroupEnabled = new BoolProperty();
        public readonly BoolProperty IsGooglePlusGroupEnabled = new BoolProperty();
        public readonly BoolProperty IsTwitterEnabled = new BoolProperty();
        public readonly BoolProperty IsInstagramEnabled = new BoolProperty();
        public readonly BoolProperty IsSupportEnabled = new BoolProperty();
        public readonly BoolProperty HasUnprocessedPayments = new BoolProperty();
        /// <summary>
        /// Refresh forces this to 0 whenever KayakoSupportManager.CanUse is false, whatever
        /// UnreadCount holds.
        /// </summary>
        public readonly IntProperty SupportRepliesCount = new IntProperty();

        public HelpContext()
        {
        }

        protected override void Initialize(UserReadGuard user)
        {
            QuestCompletionByClient.TryComplete(user, QuestCompletionByClientCode.OpenHelp, 0);

            if (AppView.Video.IsAvaliable)
                LearningVideoYoutubeId.SetLocalizedValue("forms-settings-help-video_id");

            // A locale that leaves a URL key blank hides that button; Facebook additionally
            // requires AppViewModel.Facebook.CanUse.
            IsForumEnabled.Set(HasLocalization("common-forum-baseUrl"));
            IsFacebookGroupEnabled.Set(AppViewModel.Facebook.CanUse && HasLocalization("common-facebook-groupUrl"));
            IsGooglePlusGroupEnabled.Set(HasLocalization("common-googlePlus-groupUrl"));
            IsTwitterEnabled.Set(HasLocalization("common-twitter-groupUrl"));
            IsInstagramEnabled.Set(HasLocalization("common-instagram-groupUrl"));
            // Support visibility follows the tickets URL key only; KayakoSupportManager.CanUse
            // gates the reply count, not this flag.
            IsSupportEnabled.Set(HasLocalization("common-kayako-ticketsUrl"));

            // The desk's FAQ that OnHelp opens (nothing else loads it).
            AppViewModel.KayakoSupport.Init();
            // The FAQ language comes from the device culture rather than the game's localizer,
            // e.g. a device set to German requests "de".
            AppViewModel.KayakoSupport.LoadFaq(AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName);
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(AppViewModel.KayakoSupport.OnReplyCountChange);
            Subscriber.Enable(AppModel.Payments.OnPurchasesChange);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // The pending-payments flag is re-read on every refresh, so it tracks
            // AppModel.Payments.HasPayments after the purchases event fires.
            SupportRepliesCount.Set(!KayakoSupportManager.CanUse ? 0 : AppViewModel.KayakoSupport.UnreadCount);
            HasUnprocessedPayments.Set(AppModel.Payments.HasPayments);
        }

        private static bool HasLocalization(string key)
        {
            // Both a null and an empty result count as missing, but a key that resolves to
            // whitespace still counts as present.
            return !string.IsNullOrEmpty(Localizer.Instance.Localize(key));
        }

        /// <summary>
        /// With the FAQ loaded and showable, it opens the FAQ form with that FAQ and reports both
        /// events; otherwise it falls back to ShowFaqSection(null) and reports nothing.
        /// </summary>
        public void OnHelp()
        {
            if (AppViewModel.KayakoSupport.CanShowFaq())
            {
                AppViewModel.Forms.Open(FormType.FaqForm, AppViewModel.KayakoSupport.Faq);
                AppModel.Advertising.Report(EAdvertisingEvent.FaqShow);
                AppModel.Analytics.TrackGuideButton(GuideButtonType.GameGuide);
            }
            else
            {
                AppViewModel.Support.ShowFaqSection(null);
            }
        }

        public void OnAsk()
        {
            // The analytics event is passed as a callback, so it is tracked only if
            // OpenSupportForm invokes it.
            AppViewModel.KayakoSupport.OpenSupportForm(() => AppModel.Analytics.TrackGuideButton(GuideButtonType.Support));
        }

        public void OnForum()
        {
            // Both events are reported before the link request, so they are sent even when the
            // request fails.
            AppModel.Advertising.Report(EAdvertisingEvent.ForumShow);
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Forum);

            // On success the returned link is opened; on error the localized base forum URL is
            // opened instead, the same key that IsForumEnabled checks.
            var cmd = new GetActionLinkCmd(GetActionLinkCmd.LinkAction.RedirectToForum);
            cmd.IfOk(
                (c =>
                {
                    var link = (GetActionLinkCmd) c;
                    UnityEngine.Application.OpenURL(link.Link);
                })
            ).IfError(
                (c =>
                {
                    UnityEngine.Application.OpenURL(Localizer.Instance.Localize("common-forum-baseUrl"));
                })
            ).Execute();
        }

        public void OnFacebookGroupClick()
        {
            AppModel.Advertising.Report(EAdvertisingEvent.FacebookGroupShow);
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Facebook);

            string nativeLink = Localizer.Instance.Localize("common-facebook-nativeGroupUrl");
            // The app link goes first and the web group URL second; TryOpenNativeApp decides which
            // of them opens.
            MobileUtility.TryOpenNativeApp(nativeLink, Localizer.Instance.Localize("common-facebook-groupUrl"));
        }

        public void OnInstagramClick()
        {
            AppModel.Advertising.Report(EAdvertisingEvent.InstagramShow);
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Instagram);

            MobileUtility.TryOpenNativeApp(Localizer.Instance.Localize("common-instagram-nativeGroupUrl"), Localizer.Instance.Localize("common-instagram-groupUrl"));
        }

        public void OnTwitterClick()
        {
            AppModel.Advertising.Report(EAdvertisingEvent.TwitterShow);
            AppModel.Analytics.TrackGuideButton(GuideButtonType.Twitter);

            //нативный клиент Twitter не позволяет зарегистрировать пользователя по ссылке, всегда выдает ошибку CouldNotFollow
            const string nativeLink = null;
            // Passing null as the native link leaves the web group URL as the only link given.
            MobileUtility.TryOpenNativeApp(nativeLink, Localizer.Instance.Localize("common-twitter-groupUrl"));
        }

        public void OnPaymentsProcessingClick()
        {
            // With nothing to process, the stale flag is cleared at once instead of waiting for
            // the next Refresh, and no events are reported.
            if (!AppModel.Payments.HasPayments)
            {
                HasUnprocessedPayments.Set(false);
                return;
            }

            // The waiting view is set to Blocked before ProcessLost starts, and nothing in this
            // class clears it.
            AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);

            AppModel.Advertising.Report(EAdvertisingEvent.ProcessPaymentsShow);
            AppModel.Analytics.TrackGuideButton(GuideButtonType.ProcessPaymants);
            AppModel.Payments.ProcessLost();
        }
    }
}
