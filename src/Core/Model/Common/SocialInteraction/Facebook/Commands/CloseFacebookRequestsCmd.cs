/*
 * Deletes Facebook app requests by id and removes them from the cached account info. Invalid input
 * and a logged-out state end synchronously with OnError and OnFinished. Otherwise the Graph DELETE
 * is dispatched through AppModel.MainThread, and its response is parsed by
 * ProcessFacebookApiResponseCmd. The cached request list is pruned only on a successful response.
 * Each exit path pairs an OK or an error with exactly one OnFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.GameServer;
using Facebook.Unity;

namespace Assets.Core.Model.Common.SocialInteraction.Facebook.Commands
{
    public class CloseFacebookRequestsCmd : WrapperCmd
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string[] _requestsToClose;

        public CloseFacebookRequestsCmd(string[] requestsToClose)
            : base("CloseFacebookRequestsCmd")
        {
            _requestsToClose = requestsToClose;
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            Notifier.OnRequestStart();
            if (!FB.IsLoggedIn)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            Log.InfoFormat("Call CloseRequests for {0} requests", _requestsToClose == null ? 0 : _requestsToClose.Length);
            if (_requestsToClose == null || _requestsToClose.Length == 0)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            // Blank ids are dropped before the call, so ["a", "", null] becomes ["a"]; an array of
            // only blanks ends with an error.
            _requestsToClose = _requestsToClose.Where(s => !string.IsNullOrEmpty(s)).ToArray();

            if (_requestsToClose.Length == 0)
            {
                Notifier.OnError();
                Notifier.OnFinished();
                return;
            }

            // Execute returns before the Graph response arrives, so the final notification comes
            // from the callback.
            AppModel.MainThread.DispatchOrEnqueue("FacebookManager.CloseRequests", () =>
            {
                try
                {
                    // All ids go into one DELETE on "/" as a comma-separated "ids" parameter, so
                    // ["1","2"] is sent as "1,2".
                    var queryString = string.Join(",", _requestsToClose);
                    FB.API("/", HttpMethod.DELETE, result =>
                    {
                        ProcessFacebookApiResponseCmd<Dictionary<string, bool>> cmd = new ProcessFacebookApiResponseCmd<Dictionary<string, bool>>(result, "CloseRequests");
                        cmd.IfOk(dto =>
                        {
                            // Even after a successful response, missing cached request data is
                            // reported as an error.
                            if (AppModel.Social.Facebook.AccountInfo == null || AppModel.Social.Facebook.AccountInfo.Requests == null || AppModel.Social.Facebook.AccountInfo.Requests.Data == null)
                            {
                                Notifier.OnError();
                                Notifier.OnFinished();
                                return;
                            }

                            foreach (var requestIdToDelete in _requestsToClose)
                            {
                                // RemoveAll drops every cached request that has this id, including
                                // duplicates.
                                AppModel.Social.Facebook.AccountInfo.Requests.Data.RemoveAll(r => r.Id == requestIdToDelete);
                            }

                            Notifier.OnOk();
                            Notifier.OnFinished();
                        }).IfError(dto =>
                        {
                            Notifier.OnError();
                            Notifier.OnFinished();
                        }).Execute();
                    }, new Dictionary<string, string> { { "ids", queryString } });
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to remove requests", ex);
                    Notifier.OnError();
                    Notifier.OnFinished();
                }
            });
        }
    }
}
