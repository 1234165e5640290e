using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Helpers;
using Json;
using UnityEngine;

namespace Assets.Core.Model.Common.CrossPromotion
{
    public class GetCrossPromoInfoCmd : CrossPromoCmd<GetCrossPromoInfoCmd.Output>
    {
        public GetCrossPromoInfoCmd()
        {
            // Init must come first: it creates the Request that AddParam fills.
            var init = Init("ad");

            // Parameters go out in call order: advertising id, application id, then network code.
            // Reordering changes what the server receives.
            init.AddParam(DeviceManager.RequestGoogleAdvertisingId());
            init.AddParam(BuildSettingsConfig.ApplicationId.ToString())
                .AddParam(((int)SocialNetworkId.BraredexMobile2).ToString());
        }

        protected override void OnOk(Output output)
        {
            AppModel.CrossPromotion.SetInfo(output.ImageUri, output.RedirectUri, output.Text, output.OpenEventLink);
        }

        public class Output
        {
            /// <summary>
            /// Single-letter keys are the wire names in the response JSON.
            /// </summary>
            [JsonAttribute("i")]
            public string ImageUri;

            [JsonAttribute("l")]
            public string RedirectUri;

            [JsonAttribute("t")]
            public string Text;

            [JsonAttribute("o")]
            public string OpenEventLink;
        }

        /// <summary>
        /// Members are sent as integer codes, so values must stay fixed. BraredexMobile2 is 30,
        /// e.g. "30", though declared before 22.
        /// </summary>
        public enum SocialNetworkId
        {
            Unknown = -1,
            /** VK */
            VkNet = 1,
            /** Moi Mir */
            MrNet = 2,
            /** Odkl */
            CmNet = 3,
            /** F-book */
            FbNet = 10,
            /** Viximo */
            Viximo = 11,
            /** Heyzap  */
            Heyzap = 12,
            /** MySpace  */
            MySpace = 13,
            /** Braredex company portal */
            BraredexPortal = 14,
            /** Tuenti  */
            Tuenti = 15,
            /** Hyves  */
            Hyves = 16,
            /** Mamba  */
            Mamba = 17,
            /** GooglePlus  */
            GooglePlus = 18,
            /** Mobile Guest  */
            MobileGuest = 19,
            /** Braredex mobile site */
            BraredexMobile = 20,
            /** Mail.Ru SouzNetwork */
            MailruSouzNetwork = 21,
            /** Braredex mobile site 2 */
            BraredexMobile2 = 30,
            /** Kabam Network SSO */
            KabamNetwork = 22,
        }
    }
}
