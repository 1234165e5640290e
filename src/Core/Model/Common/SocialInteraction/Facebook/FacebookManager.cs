/*
 * Holds the client-side Facebook session state: the login flag, account info with its permissions,
 * friends, invites and a note cache, plus a tracking helper. Callers push data in through the Set
 * and Update methods. The manager queues OnLogInOut when the login flag actually changes and
 * OnInit when initialisation is reported. Permission queries go through AccountInfo.Permissions,
 * so they answer false or empty until SetPermissions or UpdateAccount has supplied data.
 * UpdateAccount also feeds the account and its request senders into Notes, and Clear drops account
 * info, friends and notes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Common.Analytics;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Login;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook
{
	public class FacebookManager
	{
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string FbLastInvitationDateKey = "FacebookManager.FbLastInvitationDate";

        /// <summary>
        /// Field list for the Graph API user query; picture.type(large) asks for the large profile
        /// picture.
        /// </summary>
        public const string UserFiedsGraph = "id,name,email,first_name,last_name,locale,link,timezone,gender,apprequests,permissions,picture.type(large)";
        public const string FriendsFieldsGraph = "id,name";

        public const string SocialInvitePrefix = "i_";
        public const int MaxSendingGifstCount = 50;

		public FacebookManager()
		{
			// Starts from the SDK's login flag; after this only SetLoginState changes it, so it
			// can drift from FB.IsLoggedIn.
			IsLoggedIn = FB.IsLoggedIn;
		}

		#region Types

        public enum RequestType
        {
            SendResourcesGift,
            SendInvite,
            ShareResult
        }

        /// <summary>
        /// Keyed by the enum's int value. ShareResult has no tag here.
        /// </summary>
        public readonly Dictionary<int, string> RequestTypesData = new Dictionary<int, string>
	    {
            {(int) RequestType.SendResourcesGift, "resGift"},
            {(int) RequestType.SendInvite, "invite"}
	    };

        /// <summary>
        /// Only the gift request type has an Open Graph id here; SendInvite and ShareResult have no
        /// entry.
        /// </summary>
        public readonly Dictionary<int, string> OpenGraphRequests = new Dictionary<int, string>
	    {
            {(int) RequestType.SendResourcesGift, BuildSettings.FacebookSendResourcesGiftId}
	    };

		#endregion

        #region Properties

	    public bool CanUse { get; private set; }
        public bool IsLoggedIn { get; private set; }
        public bool IsInited { get; private set; }

        public string UserId
        {
            // Read from the SDK's current token rather than AccountInfo, so it is null whenever no
            // token exists, whatever IsLoggedIn says.
            get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
        }

        public FacebookAccountInfo AccountInfo { get; private set; }
        public List<FacebookNote> Friends { get; private set; }
        public List<ViralityInvite> Invites { get; private set; }

        public FacebookPermissions Permissions
        {
            get { return AccountInfo != null ? AccountInfo.Permissions : null; }
        }

        public readonly FacebookNoteManager Notes = new FacebookNoteManager();
        public readonly FacebookTrackingManager TrackingManager = new FacebookTrackingManager();

        public readonly EventNoExcept OnLogInOut = new EventNoExcept(typeof (FacebookManager).Name + ".LogInOutEvent");
        public readonly EventNoExcept OnInfoUpdate = new EventNoExcept(typeof (FacebookManager).Name + ".OnInfoUpdateEvent");
        public readonly EventNoExcept OnInit = new EventNoExcept(typeof (FacebookManager).Name + ".Init");

        public bool CanUseFacebook
        {
            get { return true; }
	    }

	    #endregion

        #region Methods

        public bool HasPermission(string key)
	    {
	        return Permissions != null && Permissions.HasPermission(key);
	    }

        public List<string> GetPermissionsList()
	    {
	        return Permissions != null ? Permissions.GetPermissionsList() : new List<string>(0);
	    }

	    public FacebookCredentials CreateCredentials()
	    {
            // Gated on the cached IsLoggedIn flag; the token string and user id are then read from
            // the SDK's current access token.
            if (!IsLoggedIn)
            {
                return null;
            }

	        var creds = new FacebookCredentials();
            creds.AccessToken = AccessToken.CurrentAccessToken.TokenString;
	        creds.UserId = AccessToken.CurrentAccessToken.UserId;

	        return creds;
	    }

        public bool CheckInvitationDate()
        {
            // The value is parsed as a long and read with DateTime.FromBinary, so it must be
            // stored as DateTime.ToBinary output; a missing or unparsable value allows an
            // invitation.
            var invitationDateString = AppModel.Settings.Local.GetString(FbLastInvitationDateKey);
            if (string.IsNullOrEmpty(invitationDateString))
            {
                return true;
            }

            long unixFormat;
            if (!long.TryParse(invitationDateString, out unixFormat))
            {
                Log.WarnFormat("Cannot parse DateTime long from settings\n" +
                               "Value: '{0}'", invitationDateString);
                return true;
            }

            var invitationDateTime = DateTime.FromBinary(unixFormat);
            // The window opens at the midnight after the stored day: an invite stored at 08:00 or
            // at 23:50 on day D both allow the next one only after 00:00 on day D+1, since the
            // comparison is strict.
            var nextInvitationWindowDate = invitationDateTime.AddDays(1).Date;

            var timeNow = DateTime.Now;
            return timeNow > nextInvitationWindowDate;
        }

        #endregion

	    #region Update methods

	    public void SetLoginState(bool loggedIn)
	    {
            // OnLogInOut is queued only on a real change, so repeated calls with the same value
            // raise nothing.
            if (IsLoggedIn == loggedIn)
            {
                return;
            }

	        IsLoggedIn = loggedIn;

            OnLogInOut.Enqueue();
	    }

        public void SetPermissions(FacebookPermissions permissions)
	    {
            if (permissions == null)
            {
                return;
            }

            // Account info is created on demand so permissions can be stored before the full
            // account arrives; a null argument leaves existing permissions untouched.
            if (AccountInfo == null)
            {
                AccountInfo = new FacebookAccountInfo();
            }
            AccountInfo.Permissions = permissions;
	    }

        public void SetInvitesList(Dictionary<int, FacebookRequest> requests)
	    {
            // Replaces the whole list; each dictionary key is passed to its ViralityInvite along
            // with the request.
            Invites = new List<ViralityInvite>();
	        foreach (var request in requests)
	        {
                Invites.Add(new ViralityInvite(request.Value, request.Key));
	        }
	    }

        public void SetFriends(List<FacebookNote> data)
	    {
            Friends = data;
	    }

	    public void UpdateAccount(FacebookAccountInfo info)
        {
            // A null info clears AccountInfo, while Notes.Update ignores null and keeps its cache.
            AccountInfo = info;

            Notes.Update(info);
        }
        
        public void Clear()
	    {
	        // Invites, login state and the init flags are left as they are.
	        AccountInfo = null;
            Friends = null;

	        Notes.Clear();
	    }

        public void SetIsInited(bool inited = true)
        {
            IsInited = true;

            // OnInit is queued on every call, not only the first.
            if (OnInit != null)
            {
                OnInit.Enqueue();
            }
        }

        public void SetIfCanUse(bool canUse)
        {
            CanUse = canUse;
        }

	    #endregion
	}
}
