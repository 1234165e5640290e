/*
 * Manages a Viber session: it restores a saved access token at start-up, logs in through the Viber
 * plugin, then fetches the profile and optionally the friend list through server commands, and
 * loads incoming invitations. Init must run before any PerformAfterInit action fires. Init calls
 * TryLoadUser, which checks the stored token with GetViberProfileCmd and then runs the queued
 * actions whether the check passed or not. The two feature flags and the token are kept in local
 * settings. Every write goes through AppModel.MainThread.DispatchOrEnqueue, so it happens at once
 * on the main thread or later when the queue is dispatched. Contact data lives in Notes.
 */
namespace Assets.Core.Model.Common.SocialInteraction.Viber
{
    using System;
    using System.Collections.Generic;
    using Dependencies.Logging;
    using Dependencies.Social.Viber;
    using Dependencies.Social.Viber.Data;
    using Gameplay.Login;
    using Gameplay.Misc;
    using Localization;
    using Model.Network.ViberServer;
    using Network.GameServer;
    using Commands;
    using System.Linq;

    /// <summary>
    /// Record of when an invitation to one Viber contact may be sent again;
    /// ViberNoteManager.UpdateInvitationData copies AvaliableToSendTime onto the matching note. The
    /// one-letter JSON keys are the wire names and must match the serialized data.
    /// </summary>
    [Serializable]
    public class ViberSentInvitaionData
    {
        [Json.Json("i")]
        public string ViberId;
        [Json.Json("d")]
        public DateTime AvaliableToSendTime;
    }

    public class ViberManager
    {
        static readonly ILog Log = LogManager.GetLogger(typeof (ViberManager));

        /// <summary>
        /// Passed unchanged to ViberPlugin.Login on every login.
        /// </summary>
        const ViberPermissions Permissions = ViberPermissions.All;

        /// <summary>
        /// Local settings keys; stored values are read back by these exact strings, so editing them
        /// makes earlier saved values unreachable.
        /// </summary>
        const string IsViberUserKey = "ViberManager.IsViberUseyKey";
        const string IsAvailableFeatureKey = "ViberManager.IsAvailableFeatureKey";
        const string UserKey = "ViberManager.UserDatKey";

        bool _isViberUser;
        bool _isAvailableFeature;

        /// <summary>
        /// _isInited turns true once TryLoadUser finishes; until then PerformAfterInit chains
        /// actions onto _initCallbacks.
        /// </summary>
        bool _isInited;
        Action _initCallbacks;
        /// <summary>
        /// Only one login callback is held: a second Login call before the first completes replaces
        /// it, and both results are then reported to the newer callback.
        /// </summary>
        Action<bool, string> _loginCallback;

        /// <summary>
        /// IsViberEnabled returns false, so this is false whatever the plugin reports.
        /// </summary>
        public bool IsInstalled { get { return IsViberEnabled() && ViberPlugin.IsInstalled(); } }
        /// <summary>
        /// Needs both a token and account info; a token restored by Init alone does not make this
        /// true until AccountInfo is set, as UpdateUser does.
        /// </summary>
        public bool IsLoggedIn { get { return !string.IsNullOrEmpty(AcessToken) && AccountInfo != null; } }
        public ViberAccountInfo AccountInfo { get; private set; }
        public List<ViralityInvite> Invites { get; private set; }
        public string AcessToken { get; private set; }

        public List<ViberSentInvitaionData> InvitationsData; 

        public bool IsViberUser
        {
            get
            {
                return _isViberUser;
            }
            // Stores the value in memory at once and persists it as 1 or 0; the settings write is
            // queued when the caller is off the main thread.
            private set
            {
                _isViberUser = value;
                AppModel.MainThread.DispatchOrEnqueue("ViberManager", () =>
                {
                    AppModel.Settings.Local.SetInt(IsViberUserKey, !value ? 0 : 1);
                    AppModel.Settings.Local.Save();
                });
            }
        }

        public bool IsAvailableFeature
        {
            get
            {
                // Persisted like IsViberUser, but a stored 1 still reads as false while
                // IsViberEnabled returns false.
                return IsViberEnabled() && _isAvailableFeature;
            }
            private set
            {
                _isAvailableFeature = value;
                AppModel.MainThread.DispatchOrEnqueue("ViberManager", () =>
                {
                    AppModel.Settings.Local.SetInt(IsAvailableFeatureKey, !value ? 0 : 1);
                    AppModel.Settings.Local.Save();
                });
            }
        }

        public readonly ViberNoteManager Notes = new ViberNoteManager();

        /// <summary>
        /// Reads both flags from settings and reassigns them through the setters, which save them
        /// again, then starts the token restore.
        /// </summary>
        public void Init()
        {
            IsViberUser = AppModel.Settings.Local.GetInt(IsViberUserKey) == 1;
            IsAvailableFeature = AppModel.Settings.Local.GetInt(IsAvailableFeatureKey) == 1;

            // Only exceptions thrown synchronously by TryLoadUser are caught; if one occurs before
            // its callback, _isInited stays false and actions queued by PerformAfterInit keep
            // waiting.
            try
            {
                TryLoadUser(() =>
                {
                    _isInited = true;
                    Log.InfoFormat("Successfully inited");

                    // Runs every queued action in the order they were added, then drops them so
                    // none runs twice.
                    if (_initCallbacks != null)
                        _initCallbacks();

                    _initCallbacks = null;
                });
            }
            catch (Exception ex)
            {
                Log.Error("Failed to init", ex);
            }
        }

        /// <summary>
        /// Returns null when not logged in, so callers must check the result.
        /// </summary>
        public ViberCredentials CreateCredentials()
        {
            return IsLoggedIn ? new ViberCredentials(AccountInfo.Id, AcessToken) : null;
        }

        /// <summary>
        /// Null actions are ignored; after init the action runs at once on the calling thread, and
        /// before init it is appended to the multicast _initCallbacks.
        /// </summary>
        public void PerformAfterInit(Action action)
        {
            if (action == null)
                return;

            if (_isInited)
            {
                action();
                return;
            }

            _initCallbacks += action;
        }

        /// <summary>
        /// Flow: feature check, plugin login, token check, GetViberProfileCmd, SaveUser and, when
        /// needLoadFriends is true, GetViberUsersCmd; each branch ends in one LoginCallback call.
        /// </summary>
        public void Login(Action<bool, string> callback, bool needLoadFriends)
        {
            _loginCallback = callback;

            if (!IsAvailableFeature)
            {
                LoginCallback(false, Localizer.Instance.Localize("viber-error-noAvailable"));
                return;
            }

            ViberPlugin.Login(Permissions, (string token) =>
            {
                Log.InfoFormat("Viber login finished [hasData={0}]", !string.IsNullOrEmpty(token));

                AcessToken = token;

                // The literal string "null" is treated the same as a null or empty token.
                if (token == null || token.Equals(string.Empty) || token.Equals("null"))
                {
                    Log.Error("ViberPlugin.Login. Token is null");
                    LoginCallback(false, Localizer.Instance.Localize("viber-error-loginError"));
                    return;
                }

                Log.Info("ViberPlugin.Login. Token received");

                var cmd = new GetViberProfileCmd(token);
                cmd
                    .IfOk(delegate(BaseViberCmd<ViberRequest<GetViberProfileCmd.Input>, ViberResponse<GetViberProfileCmd.Output>> profileCmd)
                    {
                        // Persists AcessToken so the next Init can restore the session without a
                        // plugin login.
                        SaveUser();

                        if (!needLoadFriends)
                        {
                            LoginCallback(true);
                            return;
                        }

                        var usersCmd = new GetViberUsersCmd();
                        usersCmd
                            .IfOk(() =>
                            {
                                LoginCallback(true);
                            })
                            .IfError(() =>
                            {
                                // Friend-list errors report failure without a localized message,
                                // so the callback receives a null error.
                                LoginCallback(false);
                            })
                            .Execute();
                    })
                    .IfError(delegate(BaseViberCmd<ViberRequest<GetViberProfileCmd.Input>, ViberResponse<GetViberProfileCmd.Output>> profileCmd)
                    {
                        LoginCallback(false, Localizer.Instance.Localize("viber-error-loginError"));
                    })
                    .Execute();
            });
        }

        /// <summary>
        /// Does nothing unless logged in; otherwise removes the saved token from settings and
        /// clears the in-memory session.
        /// </summary>
        public void Logout()
        {
            if (!IsLoggedIn)
                return;

            ClearUser();
            AcessToken = null;
            AccountInfo = null;

            Log.Info("Viber logout");
        }

        /// <summary>
        /// Overrides both flags, persisting each through its setter.
        /// </summary>
        public void SetConfig(bool isViberUser, bool enabled)
        {
            IsViberUser = isViberUser;
            IsAvailableFeature = enabled;
        }

        /// <summary>
        /// Takes the feature flag from the server feature settings; missing Features means
        /// disabled. IsViberUser is left unchanged.
        /// </summary>
        public void SetConfig()
        {
            IsAvailableFeature = AppModel.Settings.Features != null
                && AppModel.Settings.Features.ViberLoginEnabled;
        }

        /// <summary>
        /// Skipped when not logged in; a successful friend fetch reloads invitations, and errors
        /// are ignored.
        /// </summary>
        public void LoadFriends()
        {
            if (!IsLoggedIn)
                return;

            var cmd = new GetViberUsersCmd();
            cmd
                .IfOk(usersCmd =>
                {
                    ProcessInvites();
                })
                .Execute();
        }

        /// <summary>
        /// An empty id is logged and ignored, keeping the previous AccountInfo; otherwise a new
        /// info object replaces it, which together with a token makes IsLoggedIn true.
        /// </summary>
        public void UpdateUser(string id, string name, string photoId)
        {
            if (string.IsNullOrEmpty(id))
            {
                Log.Error("Empty viber id");
                return;
            }

            var info = new ViberAccountInfo();
            info.Id = id;
            info.Name = name;
            info.PhotoId = photoId;
            AccountInfo = info;
        }

        /// <summary>
        /// AccountInfo must be set, since its Id is read before the request. Invites is replaced by
        /// an empty list straight away, so readers see no invites until the response arrives.
        /// </summary>
        public void ProcessInvites()
        {
            Invites = new List<ViralityInvite>();
            var invitationCmd = new GetViberInvitationsCmd(AccountInfo.Id);
            invitationCmd.IfOk(cmd =>
                {
                    // A response without data or without an invitation list leaves Invites empty.
                    if (invitationCmd.Response.Dto == null || invitationCmd.Response.Dto.Invitations == null)
                        return;

                    try
                    {
                        // Each server invitation becomes one ViralityInvite carrying its cluster
                        // id and the inviter's Viber id; any exception while mapping is logged
                        // rather than thrown.
                        Invites.AddRange(invitationCmd.Response.Dto.Invitations.Select(invite => new ViralityInvite(invite.ClusterId, invite.InviterViberId)));
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                })
                .Execute();
        }

        /// <summary>
        /// Clears only the contact notes; the token, account info and flags stay.
        /// </summary>
        public void Clear()
        {
            Notes.Clear();
        }

        #region Private members

        /// <summary>
        /// Tolerates a missing callback, so Login can be given null.
        /// </summary>
        void LoginCallback(bool success, string error = null)
        {
            if (_loginCallback != null)
                _loginCallback(success, error);
        }

        /// <summary>
        /// Reports failure without a request when the app-level Viber instance is not installed or
        /// no token is saved. Otherwise the saved token is checked with GetViberProfileCmd and, on
        /// success, kept as AcessToken.
        /// </summary>
        void TryLoadUser(Action callback)
        {
            if (!AppModel.Social.Viber.IsInstalled)
            {
                OnInitCallback(callback, false);
                return;
            }

            var tocken = LoadUser();

            if (string.IsNullOrEmpty(tocken))
            {
                OnInitCallback(callback, false);
                return;
            }

            var cmd = new GetViberProfileCmd(tocken);
            cmd
                .IfOk(delegate(BaseViberCmd<ViberRequest<GetViberProfileCmd.Input>, ViberResponse<GetViberProfileCmd.Output>> profileCmd)
                {
                    AcessToken = profileCmd.Request.Dto.Token;

                    OnInitCallback(callback, true);
                })
                .IfError(delegate(BaseViberCmd<ViberRequest<GetViberProfileCmd.Input>, ViberResponse<GetViberProfileCmd.Output>> profileCmd)
                {
                    OnInitCallback(callback, false);
                })
                .Execute();
        }

        /// <summary>
        /// On failure the saved token is deleted before the callback runs, so a rejected token is
        /// not retried on the next start.
        /// </summary>
        void OnInitCallback(Action callback, bool success)
        {
            if (!success)
                ClearUser();

            if (callback != null)
                callback();
        }

        /// <summary>
        /// Gate for IsInstalled and IsAvailableFeature; returning false keeps both false.
        /// </summary>
        static bool IsViberEnabled()
        {
            return false;
        }

        /// <summary>
        /// Without a token nothing is written, leaving any earlier saved token in place.
        /// </summary>
        void SaveUser()
        {
            if (string.IsNullOrEmpty(AcessToken))
                return;

            AppModel.MainThread.DispatchOrEnqueue("ViberManager.SaveUser", () =>
            {
                AppModel.Settings.Local.SetString(UserKey, AcessToken);
                AppModel.Settings.Local.Save();
                Log.Info("User token was saved");
            });
        }

        /// <summary>
        /// Clears the in-memory token at once; removal from settings goes through the main-thread
        /// dispatch like the other writes.
        /// </summary>
        void ClearUser() {
            AcessToken = null;
            AppModel.MainThread.DispatchOrEnqueue("ViberManager.ClearUser", () =>
            {
                AppModel.Settings.Local.DeleteKey(UserKey);
                AppModel.Settings.Local.Save();
                Log.Info("User token was cleared");
            });
        }

        /// <summary>
        /// Returns the raw saved token; TryLoadUser treats null or empty as no saved user.
        /// </summary>
        string LoadUser()
        {
            return AppModel.Settings.Local.GetString(UserKey);
        }

        #endregion
    }

}
