using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Facebook.Unity;
using Json;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Turns a Graph API result into a command outcome. Only a non-empty SDK error ends as an
    /// error, with its message in FaultDto; anything else is OK.
    /// </summary>
    public class ProcessFacebookApiResponseCmd<T> : WrapperCmd<T> where T : class
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IGraphResult _result;
        private readonly string _actionName;

        public ProcessFacebookApiResponseCmd(IGraphResult result, string actionName) : base("ProcessFacebookApiResponseCmd")
        {
            _result = result;
            _actionName = actionName;
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            // data stays null on an empty body or a parse failure, and both still end as OK, so
            // callers must check ResultDto for null.
            T data = null;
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
                    // Parse errors are logged and swallowed here.
                    data = JsonMain.FromJsonStr<T>(_result.RawResult, false);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to parse responce [Type={0}]", typeof (T).Name), e);
                }
            }
            else
            {
                Log.InfoFormat("Action [{0}] finished with empty response", _actionName);
            }

            if (isSuccess)
            {
                ResultDto = data;
                Notifier.OnOk();
            }
            else
            {
                FaultDto = new FaultDto {Message = _result.Error};
                Notifier.OnError();
            }

            Notifier.OnFinished();
        }
    }
}
