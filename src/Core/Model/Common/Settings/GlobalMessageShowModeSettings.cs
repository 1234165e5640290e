using JetBrains.Annotations;
using Json;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
	[UsedImplicitly]
    public class GlobalMessageShowModeSettings 
    {
		#region Properties

        [JsonAttribute("i")]
	    public GlobalMessageShowModeId Id;
		
        [JsonAttribute("p")]
	    public bool DisablePromoIfMessageExist;
		
        [JsonAttribute("l")]
		public int MinLevel;
				
        [JsonAttribute("d")]
		public int DaysAfterRegistration;

		#endregion

		#region Constructors

        public static GlobalMessageShowModeSettings Create(SignInResultDto dto)
        {
            // The key includes the colon, so IndexOf below finds the separator, and the rest is
            // the JSON body.
            string targert = dto.SignInParameters.Find(p => p != null && p.StartsWith("globalMessagesShowMode:"));
            if (targert == null)
            {
                // A missing entry yields a default instance rather than null, so callers need no
                // null check.
                return new GlobalMessageShowModeSettings();
            }

            int valueStart = targert.IndexOf(':');
            string json = targert.Substring(valueStart + 1);
            return json.FromJsonStr<GlobalMessageShowModeSettings>(false);
        }

		#endregion
    }
}
