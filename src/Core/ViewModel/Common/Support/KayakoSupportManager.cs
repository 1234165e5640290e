using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Support;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.GlobalEvents;
using Assets.Core.Model.Common.Kayako;
using Assets.Core.Dependencies.Kayako.Articles;
using Assets.Core.Dependencies.Kayako.Commands;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Network.GameServer;
using KayakoRestApi;
using KayakoRestApi.Core.Knowledgebase;
using KayakoRestApi.Core.Tickets;
using KayakoRestApi.Core.Tickets.Extension;
using KayakoRestApi.Core.Users;
using KayakoRestApi.Utilities;

namespace Assets.Core.ViewModel.Common.Support
{
    public class KayakoSupportManager : ISupport
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly Breadcrumb<string> Breadcrumbs = new Breadcrumb<string>(30);

        private string _appId;

        private string _imagePath;

        public readonly KayakoClient Client;

        public EventNoExcept OnAttachmentUpdated = new EventNoExcept();

        public EventNoExcept<int> OnPostsUpdated = new EventNoExcept<int>();

        public EventNoExcept<int> OnRateStatusUpdated = new EventNoExcept<int>();

        public UserEvent OnReplyCountChange = new UserEvent("SupportManager.OnReplyCountChange");

        public EventNoExcept OnTicketsUpdated = new EventNoExcept();

        public EventNoExcept<int> OnTicketUpdated = new EventNoExcept<int>();

        public EventNoExcept OnUserUpdated = new EventNoExcept();

        public static bool CanUse { get { return AppModel.Settings.CanUseKayako; } }

        public bool IsInited;

        public KayakoSupportManager()
        {
            Client = new KayakoClient(
                AppModel.Settings.DeviceGuid,
                BuildSettingsConfig.KayakoApiKey,
                BuildSettingsConfig.KayakoSecretKey,
                BuildSettingsConfig.KayakoUrl);

            Notes = new ArticlesNoteManager();

            SupportNativeManager.ImagePathSelected += SupportNativeManager_ImagePathSelected;
            SupportNativeManager.MarkTicketAsUnread += SupportNativeManager_MarkTicketAsUnread;
            SupportNativeManager.TicketNeedsRating += SupportNativeManager_TicketNeedsRating;
            SupportNativeManager.Init();
            StaticEvent.SubscribeAsyncOnMainThread<GlobalEventNeedSupport>("Open support", NeedSupportCallback);
        }

        public ArticlesNoteManager Notes { get; private set; }
        public bool HasAttachemt
        {
            get { return !string.IsNullOrEmpty(_imagePath); }
        }

        public int User { get; private set; }
        public int Department { get; private set; }
        public List<Ticket> Tickets { get; private set; }
        public List<TicketCategory> TicketCategories { get; private set; }
        public KnowledgebaseCategory Faq { get; private set; }
        public int UnreadCount { get; private set; }
        public string UserId { get; private set; }

        KayakoClient ISupport.Client
        {
            get { return Client; }
        }

        public void Init()
        {
            _appId = AppModel.Settings.AppBundleName;
        }

        public void Reset()
        {
            UserId = null;
            _imagePath = null;
            IsInited = false;
        }

        public void OpenSupportForm(Action callback = null)
        {
            if (!AppModel.MainThread.IsCurrent)
            {
                AppModel.MainThread.DispatchOrEnqueue("OpenSupportForm", () => OpenSupportForm(callback));
                return;
            }

            if (!CanUse)
            {
                AppViewModel.Support.ShowConversation();
                return;
            }

            if (AppModel.IsActive)
            {
                AppViewModel.CloseAllPopups();
                AppViewModel.Forms.Open(FormType.SupportForm, null);
            }
            else
            {
                AppViewModel<ILoginManager>.Impl.RequestRestart(LoginParams.With(AuthOption.Support));
            }

            AppModel.Advertising.Report(EAdvertisingEvent.ConversationShow);

            if (callback != null)
                callback();
        }

        public void GetArticleContent(KnowledgebaseArticle article, Action<string> callback)
        {
            if (article == null || callback == null)
            {
                Log.Error("Params is empty");
                return;
            }

            if (Notes.Contains(article.Id) && Notes[article.Id].KnownEditDate >= article.LastEditTime)
            {
                callback(Notes[article.Id].Content);
                return;
            }

            var cmd = new LoadArticleCmd(this, article, Notes.Contains(article.Id) ? Notes[article.Id].KnownEditDate : -1);
            cmd.IfOk(cmdSuccess => { callback(Notes.Contains(article.Id) ? Notes[article.Id].Content : null); })
                .IfError(cmdError => { callback(null); }).Execute();
        }

        public void SetUserId(string userId)
        {
            UserId = userId;
        }

        public void InitConversion(Action action)
        {
            var cmd = new LoadUserCmd(
                this,
                AppModel.Settings.AppBundleName,
                AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName,
                AppModel.Settings.DeviceGuid,
                UserId);
	
            cmd.IfStarting(cmdStart => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfOk(cmdSuccess => IsInited = true).IfFinished(cmdFinish =>
                {
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                    if (action != null)
                        action();
                }).Execute();
        }

        public void TryLoadPosts(Ticket ticket)
        {
            var cmd = new LoadPostsCmd(this, ticket.Id, User, ticket.KnownPostId);
            cmd.IfStarting(cmdStart => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(cmdFinish => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                .Execute();
        }

        public void LoadFaq(string lang)
        {
            Notes.Init();
            var cmd = new LoadFaqCmd(
                this,
                _appId,
                lang);
            cmd.Execute();
        }

        public void CreateTicket(string subject, string message,
            int type, int? subtypeid, int? serverId,
            Dictionary<string, string> metadata)
        {
            var cmd = new CreateTicketCmd(new CreateTicketCmd.Input
            {
                Support = this,
                Subject = subject,
                Message = message,
                Breadcrumbs = Breadcrumbs.ToString(),
                Metadata = metadata,
                Filename = _imagePath,
                TypeId = type,
                Subtypeid = subtypeid,
                ServerId = serverId,
                Lang = AppModel.Settings.GetDeviceCulture().TwoLetterISOLanguageName,
                User = User,
                Department = Department,
            });

            cmd.IfStarting(c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute();
        }

        public void AddPost(int ticketId, string message)
        {
            var cmd = new AddPostCmd(this, ticketId, message, User, _imagePath);
            cmd.IfStarting(c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(c =>
                {
                    AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
                    ClearAttachment();
                })
                .Execute();
        }

        public void RateTicket(int ticketId, int rating, string comment = null)
        {
            if (Tickets == null) return;

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null) return;
            if (!ticket.IsClosed) return;

            if (rating < 0 || rating > 5) return;

            var cmd = new RateTicketCmd(this, ticketId, User, rating, comment);
            cmd.IfStarting(c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                .IfFinished(c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked)).Execute();
        }

        public void MarkAsUnread(int ticketId)
        {
            if (Tickets == null) return;

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null) return;

            if (ticket.IsRead)
            {
                ticket.IsRead = false;
                UpdateUnreadCount(UnreadCount + 1);
            }
            OnTicketsUpdated.Enqueue();
        }

        public void UpdateRateStatus(int ticketId, bool status)
        {
            if (Tickets == null) return;

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null) return;

            ticket.NeedRate = status;
            ticket.IsClosed = true;

            OnRateStatusUpdated.Enqueue(ticketId);
            OnTicketsUpdated.Enqueue();
        }

        void ISupport.UpdateTickets(List<Ticket> tickets)
        {
            Tickets = tickets;
            OnTicketsUpdated.Enqueue();
        }

        void ISupport.UpdateTicketPosts(int ticketId, List<TicketPost> posts)
        {
            if (Tickets == null || posts == null || posts.Count == 0) return;

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null) return;

            if (ticket.Posts == null || ticket.Posts.Count == 0)
            {
                ticket.Posts = posts;
            }
            else
            {
                ticket.Posts.AddRange(posts);
            }

            ticket.Posts.Sort(PostsSort);
            ticket.KnownPostId = ticket.Posts.Max(item => item.Id);
            ticket.IsRead = true;

            AppModel.MainThread.DispatchOrEnqueue("Kayako.UpdateTicketPosts", () =>
            {
                var postsCache = AppModel.Settings.KnownPostsIds ?? new Dictionary<int, int>();
                if (postsCache.ContainsKey(ticket.Id))
                {
                    if (postsCache[ticket.Id] != ticket.LastPost.Id)
                    {
                        postsCache[ticket.Id] = ticket.LastPost.Id;
                        UpdateUnreadCount(UnreadCount - 1);
                    }
                }
                else
                {
                    postsCache.Add(ticket.Id, ticket.LastPost.Id);
                }

                AppModel.Settings.KnownPostsIds = postsCache;
            });

            OnPostsUpdated.Enqueue(ticketId);
        }

        void ISupport.UpdateTicketPosts(int ticketId, TicketPost post)
        {
            if (Tickets == null || post == null) return;

            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null) return;

            if (ticket.Posts == null)
            {
                ticket.Posts = new List<TicketPost>() {post};
            }
            else
            {
                if (!ticket.Posts.Exists(item => item.Id == post.Id))
                    ticket.Posts.Add(post);
                else
                    Log.Warn("Post already exists");
            }

            ticket.Posts.Sort(PostsSort);
            ticket.KnownPostId = ticket.Posts.Max(item => item.Id);

            if (post.IsSurveyComment)
            {
                UpdateRateStatus(ticketId, false);
            }
            OnPostsUpdated.Enqueue(ticketId);
        }

        void ISupport.UpdateUser(UserData user)
        {
            if (user == null) return;

            User = user.UserId;
            Department = user.DepartmentId;
            TicketCategories = user.TicketCategories;
            OnUserUpdated.Enqueue();
        }

        void ISupport.AttachmentWasLoaded(TicketAttachment attachment)
        {
            if (attachment.Contents == null || string.IsNullOrEmpty(attachment.FileName)) return;

            AppModel.MainThread.DispatchOrEnqueue("SaveAttachment", () => SupportNativeManager.ShowImage(attachment));
        }

        public static void LeaveBreadcrumbs(string breadcrumb)
        {
            Breadcrumbs.LeaveBreadcrumb(breadcrumb);
        }

        public List<TicketPost> GetPostsByTicketId(int id)
        {
            if (Tickets == null) return null;
            var ticket = Tickets.FirstOrDefault(item => item.Id == id);
            return ticket != null ? ticket.Posts : null;
        }

        public Ticket GetTicketForPost(int postId)
        {
            return Tickets != null
                ? Tickets.FirstOrDefault(
                    item => item.Posts != null && item.Posts.Any(post => post.Id == postId))
                : null;
        }

        public void ChooseAttachment(Action onError)
        {
            CallWithRequestPermission(SupportNativeManager.ChooseImage, onError);
        }

        public void SetAttachment(string path)
        {
            _imagePath = path;
            OnAttachmentUpdated.Enqueue();
            Log.InfoFormat("KayakoSupportManager. Set attachment [path={0}]", path);
        }

        public void ClearAttachment()
        {
            _imagePath = null;
            OnAttachmentUpdated.Enqueue();
        }

        public void LoadAttachment(int attachmentId, int postId, int ticketId, Action onError)
        {
            CallWithRequestPermission(() =>
            {
                var cmd = new LoadImageCmd(this, attachmentId, postId, ticketId);
                cmd.IfStarting(c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked))
                    .IfFinished(
                        c => AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked))
                    .Execute();
            }, onError);
        }

        public void UpdateKnowledgebase(KnowledgebaseCategory knowledgebase)
        {
            Faq = knowledgebase;
        }

        public void UpdateTickets(Ticket ticket)
        {
            if (ticket == null) return;
            if (Tickets == null)
            {
                Tickets = new List<Ticket>() {ticket};
                OnTicketsUpdated.Enqueue();
            }
            else
            {
                bool isNew = !Tickets.Exists(item => item.Id == ticket.Id);

                if (isNew)
                {
                    Tickets.Add(ticket);
                    OnTicketsUpdated.Enqueue();
                }
            }
        }

        public void UpdateTicket(int ticketId)
        {
            if (Tickets == null) return;
            var ticket = Tickets.FirstOrDefault(item => item.Id == ticketId);
            if (ticket == null) return;
            ticket.NeedRate = false;
            OnTicketUpdated.Enqueue(ticket.Id);
        }

        public void UpdateUnreadCount(int count)
        {
            if (UnreadCount == count) return;
            UnreadCount = count;
            if (AppModel.IsActive)
                OnReplyCountChange.Enqueue();
        }

        public bool CanShowFaq()
        {
            return CanUse && Faq != null && (
                Faq.Articles != null && Faq.Articles.Count > 0
                || Faq.Subcategories != null && Faq.Subcategories.Count > 0);
        }

        #region Events
        private static void SupportNativeManager_TicketNeedsRating(int ticketId)
        {
            AppViewModel.KayakoSupport.UpdateRateStatus(ticketId, true);
        }

        private static void SupportNativeManager_MarkTicketAsUnread(int ticketId)
        {
            AppViewModel.KayakoSupport.MarkAsUnread(ticketId);
        }

        private static void SupportNativeManager_ImagePathSelected(string filepath)
        {
            AppViewModel.KayakoSupport.SetAttachment(filepath);
        }
        #endregion

        private static int PostsSort(TicketPost left, TicketPost right)
        {
            if (left == null) return -1;
            if (right == null) return 1;
            return left.Id.CompareTo(right.Id);
        }

        private void CallWithRequestPermission(System.Action onSuccess, System.Action onError)
        {
            if (onSuccess == null) return;
            if (SupportNativeManager.HasPermissions())
            {
                onSuccess();
            }
            else
            {
                SupportNativeManager.RequestPermissions(granted =>
                {
                    if (granted)
                        onSuccess();
                    else if (onError != null)
                        onError();
                });
            }
        }

        private void UnityLoggerLogAdded(string str)
        {
            if (!CanUse) return;
            LeaveBreadcrumbs(str);
        }

        private void NeedSupportCallback(GlobalEventNeedSupport needSupportEvent)
        {
            OpenSupportForm();
        }
    }
}
