using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Common.Settings
{
    /// <summary>
    /// Client logging as the server sets it at sign-in (the "logService:" parameter, JSON): whether
    /// logs are sent and to which address, whether stack traces go with them, and the addresses
    /// probed after a network error.
    /// </summary>
    public class LogServiceSettings
    {
        [Json("e")]
        public bool IsEnabled;

        [Json("s")]
        public bool StackTraceEnabled;

        [Json("u")]
        public string Url;

        [Json("t")]
        public List<string> NetworkTestUrls;

        public static LogServiceSettings Create(SignInResultDto dto)
        {
            var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("logService:"));
            if (parameter == null)
                return new LogServiceSettings();
            return JsonMain.FromJsonStr<LogServiceSettings>(parameter.Substring(parameter.IndexOf(':') + 1), false);
        }
    }
}
