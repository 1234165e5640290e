using System;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Reloads the granted permissions from /me/permissions into the model.
    /// </summary>
    public class LoadFacebookPermissionsCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public LoadFacebookPermissionsCmd() : base("LoadFacebookPermissionsCmd") { }

        public override void Execute()
        {
            Notifier.OnStarting();

            // Needs only an initialized SDK, not a login.
            if (!FB.IsInitialized)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Notifier.OnRequestStart();

            Log.Info("Call LoadPermissions");
            try
            {
                FB.API("/me/permissions", HttpMethod.GET, results =>
                {
                    new ProcessFacebookApiResponseCmd<FacebookPermissions>(results, "LoadPermissions")
                        .IfFinished(cmd =>
                        {
                            // This runs after both a successful and a failed response, so the
                            // permissions are overwritten with whatever was parsed and this
                            // command reports OK either way.
                            AppModel.Social.Facebook.SetPermissions(cmd.ResultDto);
                            ResultDto = cmd.FaultDto.Message;
                            Notifier.OnOk();
                            Notifier.OnFinished();
                        })
                        .Execute();
                });
            }
            catch (Exception e)
            {
                ResultDto = e.Message;
                Log.Error("Failed to load permissions", e);
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }
    }
}
