using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Fetches ids_for_business for the user and forwards the raw JSON body unchanged to the game
    /// server.
    /// </summary>
    public class RequestFacebookBusinessIdsCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RequestFacebookBusinessIdsCmd() : base("RequestFacebookBusinessIdsCmd") {}

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();

            FB.API("/me", HttpMethod.GET, result =>
            {
                if (!string.IsNullOrEmpty(result.Error))
                {
                    Log.Error("Failed to RequestBusinessIds: " + result.Error);
                    ResultDto = result.Error;

                    Notifier.OnError();
                    Notifier.OnFinished();
                }
                else
                {
                    // The app state is checked only when the answer arrives. If the app is
                    // inactive by then, nothing is sent to the server.
                    if (!AppModel.IsActive)
                    {
                        Notifier.OnError();
                        Notifier.OnFinished();
                        return;
                    }

                    new SetFacebookBusinessIdsCmd(result.RawResult)
                        .IfStarting(cmd => { Log.Info("SetFacebookBusinessIdsCmd command has been sent, data = " + result.RawResult); })
                        .IfOk(Notifier.OnOk)
                        .IfError(Notifier.OnError)
                        .IfFinished(Notifier.OnFinished)
                        .Execute();
                }
            }, new Dictionary<string, string>
            {
                {"fields", "ids_for_business"}
            });
        }
    }
}
