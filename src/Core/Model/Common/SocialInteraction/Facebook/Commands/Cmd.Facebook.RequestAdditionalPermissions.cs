using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    /// <summary>
    /// Asks the user for extra read permissions. If the request finishes without error, permissions
    /// are reloaded so the model reflects the new set.
    /// </summary>
    public class RequestFacebookAdditionalPermissionsCmd : WrapperCmd<string>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IEnumerable<string> _permissons;

        public RequestFacebookAdditionalPermissionsCmd(IEnumerable<string> permissons) : base("RequestFacebookAdditionalPermissionsCmd")
        {
            _permissons = permissons;
        }

        public override void Execute()
        {
            Notifier.OnStarting();

            if (!FB.IsInitialized)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Log.InfoFormat("Request additional permission: [{0}]", _permissons);

            // A null list ends as an error before any dialog is shown; the log line above still
            // runs.
            if (_permissons == null)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            try
            {
                Notifier.OnRequestStart();

                FB.LogInWithReadPermissions(_permissons, result =>
                {
                    // Only a non-null error counts as failure. Otherwise the outcome comes from
                    // LoadFacebookPermissionsCmd, whose OK, error and finish are forwarded to this
                    // command's notifier.
                    if (result.Error != null)
                    {
                        ResultDto = result.Error;
                        Log.WarnFormat("Request permission finished with error: [{0}]", result.Error);
                        Notifier.OnError();
                        Notifier.OnFinished();
                    }
                    else
                    {
                        Log.Info("Request permission finished without errors");
                        
                        // запускаем обновление прав доступа
                        new LoadFacebookPermissionsCmd()
                            .IfOk(Notifier.OnOk)
                            .IfError(Notifier.OnError)
                            .IfFinished(Notifier.OnFinished)
                            .Execute();
                    }
                });
            }
            catch (Exception e)
            {
                ResultDto = e.Message;
                Log.Error("Failed to request additional permission", e);
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }
    }
}
