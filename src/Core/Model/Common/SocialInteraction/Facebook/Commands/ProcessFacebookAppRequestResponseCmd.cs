using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Turns an app request dialog result into a FacebookRequestResult. Only a non-empty SDK error
    /// makes it an error.
    /// </summary>
    public class ProcessFacebookAppRequestResponseCmd : WrapperCmd<FacebookRequestResult>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAppRequestResult _result;
        private readonly string _actionName;

        public ProcessFacebookAppRequestResponseCmd(IAppRequestResult result, string actionName) : base("ProcessFacebookAppRequestResponseCmd")
        {
            _result = result;
            _actionName = actionName;
        }
       
        public override void Execute()
        {
            Notifier.OnStarting();

            FacebookRequestResult facebookRequestResult = null;
            bool isSuccess = true;

                if (!string.IsNullOrEmpty(_result.Error))
            {
                Log.WarnFormat("Action [{0}] error: [{1}]", _actionName, _result.Error);
                isSuccess = false;
            }
            else if (!string.IsNullOrEmpty(_result.RawResult))
            {
                Log.InfoFormat("Action [{0}] successful: [{1}]", _actionName, _result.RawResult);

                try
                {
                    facebookRequestResult = new FacebookRequestResult {IsCancelled = _result.Cancelled};
                    // RequestId stays 0 when RequestID is missing or not a number.
                    long.TryParse(_result.RequestID, out facebookRequestResult.RequestId);

                    if ((_result.To != null) && _result.To.Any())
                    {
                        // Each recipient must be a number. One bad entry throws; the exception is
                        // caught below, leaving Recipients null while IsCancelled and RequestId
                        // are already set.
                        facebookRequestResult.Recipients = _result.To.Select(item => long.Parse(item)).ToList();
                    }
                    else
                    {
                        facebookRequestResult.Recipients = TryParseRecipients(_result.ResultDictionary);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to parse responce [Type={0}]", typeof (FacebookRequestResult).Name), e);
                }
            }
            else
            {
                Log.InfoFormat("Action [{0}] finished with empty response", _actionName);
            }

            // FaultDto is set even on success. ResultDto is null when the body was empty.
            ResultDto = facebookRequestResult;
            FaultDto = new FaultDto {Message = _result.Error};
            if (isSuccess)
            {
                Notifier.OnOk();
            }
            else
            {
                Notifier.OnError();
            }
            Notifier.OnFinished();
        }

        /// <summary>
        /// Fallback for when To is empty: takes every value in the result dictionary that parses as
        /// a long, whatever its key. Example: the values "42", "abc" and 7 give [42, 7]. Returns
        /// null, not an empty list, when the dictionary is null, empty or holds no numeric value.
        /// </summary>
        private static List<long> TryParseRecipients(IDictionary<string, object> dictionary)
        {
            Log.InfoFormat("Failed to find recipients for facebook command." + "");

            List<long> recipients = null;

            long socialId;
            if ((dictionary == null) || (dictionary.Count == 0)) return null;
            else
            {
                foreach (KeyValuePair<string, object> pair in dictionary)
                {

                    if (!long.TryParse(pair.Value.ToString(), out socialId)) continue;
                    else

                    {
                        if (recipients == null)
                        {
                            recipients = new List<long>{socialId};
                        }
                        else
                        {
                            recipients.Add(socialId);
                        }
                    }
                }
            }

            return recipients;
        }
    }
}
