using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Sends resource gift requests in packs of at most 50 recipients, one app request per pack,
    /// and merges each pack's result into ResultDto.
    /// </summary>
    public class SendFacebookResourcesGiftCmd : WrapperCmd<FacebookRequestResult>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string[] _fbRecipients;

        public SendFacebookResourcesGiftCmd(string[] fbRecipients)
            : base("SendFacebookResourcesGiftCmd")
        {
            _fbRecipients = fbRecipients;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            if (!FB.IsLoggedIn)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();
            // IsCancelled starts true and is ANDed with each pack's flag, so it stays true only if
            // every merged pack was cancelled. Recipients accumulate across packs, and RequestId
            // ends up as the last merged pack's id.
            ResultDto = new FacebookRequestResult
            {
                IsCancelled = true,
                Recipients = new List<long>()
            };
            SendPackOfGifts(0, _fbRecipients, OnRequestDone, OnLastRequestsDone);
        }

        /// <summary>
        /// Callback for the pack that reaches the end of the list, or for an earlier pack that stops
        /// the rest. It is the only path that reports OK and finishes the notifier.
        /// </summary>
        private void OnLastRequestsDone(FacebookRequestResult result)
        {
            OnRequestDone(result);
            Notifier.OnOk();
            Notifier.OnFinished();
        }

        private void OnRequestDone(FacebookRequestResult result)
        {
            // A failed pack reports null and adds nothing.
            if (result == null)
            {
                return;
            }
            ResultDto.RequestId = result.RequestId;
            ResultDto.Recipients.AddRange(result.Recipients);
            ResultDto.IsCancelled = ResultDto.IsCancelled && result.IsCancelled;
        }

        private void SendPackOfGifts(int startIndex, string[] fbRecipients, Action<FacebookRequestResult> callback, Action<FacebookRequestResult> doneCallback)
        {
            // For example, 120 recipients give packs of 50, 50 and 20 at start indexes 0, 50 and
            // 100. An empty array gives count 0, so nothing is sent and no callback runs.
            var count = Math.Min(50, fbRecipients.Length - startIndex);
            if (count <= 0)
            {
                return;
            }

            var pack = new string[count];
            Array.Copy(fbRecipients, startIndex, pack, 0, count);
            var title = GetLocalization("common-facebook-resourcesGiftTitle", "FREE GIFT");
            var message = GetLocalization("common-facebook-resourcesGiftMessage", "You received a gift from your friend!");
            // The final pack goes straight to doneCallback. An earlier pack starts the next pack
            // only when its result is non-null and not cancelled, so one cancelled or failed pack
            // stops all later packs. The pack's own result is merged either way.
            SendRequest(pack, title, message, FacebookManager.RequestType.SendResourcesGift, startIndex + count >= fbRecipients.Length
                                                                                                ? doneCallback
                                                                                                : result =>
                                                                                                    {
                                                                                                        if (result != null && !result.IsCancelled)
                                                                                                        {
                                                                                                            SendPackOfGifts(startIndex + count, fbRecipients, callback, doneCallback);
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            doneCallback(result);
                                                                                                            return;
                                                                                                        }
                                                                                                        if (callback != null)
                                                                                                        {
                                                                                                            callback(result);
                                                                                                        }
                                                                                                    });
        }

        /// <summary>
        /// Falls back to defaultValue when the localizer returns null or empty.
        /// </summary>
        private static string GetLocalization(string keyToTheKingdom, string defaultValue)
        {
            var res = Localizer.Instance.Localize(keyToTheKingdom);
            if (string.IsNullOrEmpty(res))
            {
                res = defaultValue;
            }
            return res;
        }

        private void SendRequest(string[] fbRecipients, string title, string message, FacebookManager.RequestType request, Action<FacebookRequestResult> callback)
        {
            Log.InfoFormat("Call SendRequest [RecipientsCount={0}] [Type={1}]", fbRecipients != null ? fbRecipients.Length.ToString() : "0", request.ToString());
            string actionType;
            if (!AppModel.Social.Facebook.OpenGraphRequests.TryGetValue((int)request, out actionType))
            {
                actionType = null;
            }

            string data;
            if (!AppModel.Social.Facebook.RequestTypesData.TryGetValue((int)request, out data))
            {
                data = string.Empty;
            }

            // Gift data is extended to "{data}_{socialId}_{cluster}". For example, data "g",
            // social id "42" and cluster 3 give "g_42_3". TryGetGiftsClusterId reads the cluster
            // id from that third part.
            if (data != string.Empty && request == FacebookManager.RequestType.SendResourcesGift)
            {
                string socialUserId;
                using (var user = AppModel.ReadUserOrUseCurrent())
                {
                    socialUserId = user.RawSocialData.SocialId;
                }

                // Without a social id the data is sent unchanged. It then lacks the three-part
                // shape the receiving side requires.
                if (!string.IsNullOrEmpty(socialUserId))
                {
                    data = string.Format("{0}_{1}_{2}", data, socialUserId, AppModel.Settings.GameServer.Cluster.Id);
                }
            }
            try
            {
                FB.AppRequest(message: message,
                              actionType: OGActionType.SEND,
                              objectId: actionType,
                              to: fbRecipients,
                              data: data,
                              title: title,
                              callback: result =>
                              {
                                  var processRequestsCmd = new ProcessFacebookAppRequestResponseCmd(result, request.ToString());
                                  // When ProcessFacebookAppRequestResponseCmd fails, the callback
                                  // gets null, which stops the pack chain as a throw does.
                                  processRequestsCmd.IfOk(cmd => callback(cmd.ResultDto)).IfError(cmd => callback(null)).Execute();
                              });
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to send request [Type={0}]", request), ex);
                // A synchronous throw reports null, which stops the pack chain in SendPackOfGifts.
                if (callback != null)
                {
                    callback(null);
                }
            }
        }
    }
}
