using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Logging;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// Plain holder for social data, friend ids and connection details, with no logic.
    /// </summary>
    public class CommonSocialData
    {
        public UserSocialData Data;
        public List<string> FriendIds;
        public NetworkConnectionDto NetworkConnectionDto;
    }
}
