/*
 * Keeps the device's authentication state (a DeviceAuthState with cluster blocks keyed by cluster
 * id and a current cluster id) and a ClientData record of recent logins. Both are saved to local
 * and cloud settings and read back local first. Initialize loads them on the main thread and
 * converts credentials found under the OldCredentialsSettingsKeyFormat keys when no state is
 * stored. InitRequestDto puts the state into an auth request, and ProcessResponseDto turns the
 * response's actions into an AuthActionsChain. That chain calls back into Process, which hands
 * each action to a handler that changes state, asks the user, calls a server or saves, and then
 * advances or breaks the chain. All access to _state goes through _syncObject, and persistence
 * runs on the main thread, either dispatched there or behind a CheckCurrent call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Login.Commands;
using Assets.Core.Model.Network.AuthServer.Dto;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Login
{
    /// <summary>
    /// Keeps authentication state along all sessions on device.
    /// State keeps between user logins (except application restart).
    /// State keeps between game clusters logins and other actions on other clusters by current user.
    /// 
    /// On login, auth server request include DeviceAuthState and some other modifications from
    /// prev. application logic, or nothing. Response from auth server includes list of server commands needed
    /// to do on user side.
    /// Each response includes full new version of DeviceAuthState. DeviceAuthState
    /// describes all logins / users on all known clusters.
    /// </summary>
    public class AuthManager : IAuthActionsProcessor
    {
        #region Инициализация

        /// <summary>
        /// Settings key under which the whole DeviceAuthState is stored, in both local and cloud
        /// settings.
        /// </summary>
        private const string StateKey = "AuthManager.State";
        /// <summary>
        /// Read only by Migrate: slot 0 holds the guest and slot 1 the non-guest, so slot 1 gives
        /// "AuthenticateCmd_1".
        /// </summary>
        private const string OldCredentialsSettingsKeyFormat = "AuthenticateCmd_{0}";
        /// <summary>
        /// Key for the ClientData record, written by SaveClientData and read by LoadClientData.
        /// </summary>
        const string ClientDataKey = "AuthenticateCmd_ClientDataKey";

        /// <summary>
        /// Null until Initialize loads or migrates it, or until a mutating action or SetDeviceUser
        /// creates an empty one. Every access is under _syncObject, and GetClusterBlock and
        /// SaveState assume the caller already holds it.
        /// </summary>
        private DeviceAuthState _state;

        /// <summary>
        /// Set by Initialize from LoadClientData, which creates an empty record when none is
        /// stored, so it is not null after initialization.
        /// </summary>
        public ClientData ClientData { get; private set; }
        /// <summary>
        /// Set to false by Initialize; nothing else in this class reads or writes it.
        /// </summary>
        public bool IsAuthenticated { get; set; }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards _state and ClientData, which are shared by chain handlers, dispatched callbacks
        /// and the public getters.
        /// </summary>
        private readonly object _syncObject = new object();

        public AuthManager()
        {
        }

        /// <summary>
        /// Loads client data from disk.
        /// </summary>
        public void Initialize()
        {
            // Must run on the main thread. State is loaded before client data, and both are loaded
            // inside one lock, so no getter sees a half-initialized manager.
            AppModel.MainThread.CheckCurrent();

            IsAuthenticated = false;

            lock (_syncObject)
            {
                InitializeState();
                InitializeClientData();
            }

            // Loading progress is signalled only after state and client data are in place.
            StaticEvent.DispatchEnqueue(GlobalEventGameLoadingProgress.CheckCredentials);
        }

        private void InitializeState()
        {
            // A stored state, local first and then cloud, is used as is and takes precedence over
            // migration.
            _state = LoadState();

            if (_state != null)
            {
                //state loaded from storage - migration not requrired.
                return;
            }

            // Converting the old slots happens only when nothing is stored. A null result leaves
            // _state null, so HasState returns false.
            _state = Migrate();

            if (_state != null)
            {
                // Saving the migrated state means the next start loads it at the step above and
                // does not run Migrate again.
                SaveState();
            }
        }

        /// <summary>
        /// In new client version credentials format completely reworked. Previous format doesn't include portal info like
        /// player state (prev. sent on load by each portal as is), and clusterId. This method read previous credentials
        /// and reused in new format.
        /// </summary>
        private static DeviceAuthState Migrate()
        {
            // Only application ids 36 and 24 have a target cluster (2000 and 2100). For any other
            // id, clusterId stays null and Migrate returns null below, even when old credentials
            // exist.
            int? clusterId = null;
            if (BuildSettings.ApplicationId == 36)
            {
                clusterId = 2000;
            }
            if (BuildSettings.ApplicationId == 24)
            {
                clusterId = 2100;
            }

            var cluster = new ClusterBlock();

            var key = string.Format(OldCredentialsSettingsKeyFormat, 0);
            // Each old slot is read from local settings first and from cloud settings only when
            // local has nothing.
            var guest = AppModel.Settings.Local.Get<AuthServerUserCredentials>(key, true) ?? AppModel.Settings.Cloud.Get<AuthServerUserCredentials>(key, true);
            if (guest != null)
            {
                // A guest without a social id is dropped. The guest user is only ever created
                // together with its PrimaryCredentials, and IsEquals relies on that.
                if (guest.SocialId != null)
                {
                    cluster.Guest = new DeviceUser();
                    cluster.Guest.Credentials = new PrimaryCredentials(guest.SocialId.Value, guest.AuthSecurityKey);
                }
            }

            var nonguestKey = string.Format(OldCredentialsSettingsKeyFormat, 1);
            var nonguest = AppModel.Settings.Local.Get<AuthServerUserCredentials>(nonguestKey, true) ?? AppModel.Settings.Cloud.Get<AuthServerUserCredentials>(nonguestKey, true);
            if (nonguest != null)
            {
                //если раньше нонгест был идентичен гесту - гномим такие протухшие настройки от старого формата.
                if (!IsEquals(cluster.Guest, nonguest))
                {
                    // Reached only when the non-guest is not a duplicate of the guest. The user is
                    // created even if neither credential pair below is complete, which leaves a
                    // NonGuest with no credentials.
                    cluster.NonGuest = new DeviceUser();

                    if (nonguest.SocialId != null && nonguest.AuthSecurityKey != null)
                    {
                        cluster.NonGuest.Credentials = new PrimaryCredentials(nonguest.SocialId.Value, nonguest.AuthSecurityKey);
                    }
                    if (nonguest.Email != null && nonguest.Password != null)
                    {
                        cluster.NonGuest.GlobalCredentials = new GlobalAuthCredentials(nonguest.Email, nonguest.Password);
                    }
                }
            }

            // With no usable user in either slot there is nothing to migrate.
            if (cluster.Guest == null && cluster.NonGuest == null)
            {
                return null;
            }

            if (clusterId == null)
            {
                return null;
            }

            // The result holds one cluster block and makes that cluster current.
            var state = new DeviceAuthState();
            state.CurrentClusterId = clusterId;
            state.ClusterIdToBlock.Add(clusterId.Value, cluster);
            Log.Warn("Migration completed!");
            return state;
        }

        /// <summary>
        /// Returns true only when the non-guest record is a pure social login (id and key, no
        /// email-and-password pair) whose id equals the guest's. For example, guest 5 with record
        /// {SocialId 5, key set, no email} gives true, while adding an email and password gives
        /// false. guest.Credentials is not null-checked because Migrate never builds a guest
        /// without credentials.
        /// </summary>
        private static bool IsEquals(DeviceUser guest, AuthServerUserCredentials authorized)
        {
            if (guest == null ||
                authorized == null)
            {
                return false;
            }
            if (authorized.SocialId == null ||
                authorized.AuthSecurityKey == null)
            {
                return false;
            }
            if (authorized.Email != null &&
                authorized.Password != null)
            {
                return false;
            }
            return guest.Credentials.Id == authorized.SocialId.Value;
        }

        private void InitializeClientData()
        {
            ClientData = LoadClientData();
        }

        private static ClientData LoadClientData()
        {
            // Set when the record was found only in cloud settings.
            var wasMigrate = false;
            var data = AppModel.Settings.Local.Get<ClientData>(ClientDataKey, true);
            if (data == null)
            {
                data = AppModel.Settings.Cloud.Get<ClientData>(ClientDataKey, true);
                if (data != null)
                {
                    wasMigrate = true;
                }
            }
            if (data == null)
            {
                data = new ClientData();
            }
            MigrateClientData(data);
            // A missing guid, or any record taken only from cloud, gets a fresh ClientGuid, so
            // data picked up from cloud never keeps the guid stored with it.
            if (string.IsNullOrEmpty(data.ClientGuid) || wasMigrate)
            {
                data.ClientGuid = Guid.NewGuid().ToString();
            }
            return data;
        }

        /// <summary>
        /// Builds LastSuccessfulLogins from the Accounts list once. An existing
        /// LastSuccessfulLogins or a null Accounts leaves the record untouched.
        /// </summary>
        private static void MigrateClientData(ClientData data)
        {
            if (data.LastSuccessfulLogins != null)
            {
                return;
            }
            if (data.Accounts == null)
            {
                return;
            }
            data.LastSuccessfulLogins = new List<DeviceUser>();
            foreach (var account in data.Accounts)
            {
                var user = new DeviceUser();
                if (account.SocialId != null && account.AuthSecurityKey != null)
                {
                    user.Credentials = new PrimaryCredentials(account.SocialId.Value, account.AuthSecurityKey);
                }
                if (account.Email != null && account.Password != null)
                {
                    user.GlobalCredentials = new GlobalAuthCredentials(account.Email, account.Password);
                }
                // Accounts with neither a complete social pair nor a complete email-and-password
                // pair are dropped.
                if (user.Credentials != null || user.GlobalCredentials != null)
                {
                    data.LastSuccessfulLogins.Add(user);
                }
            }
        }

        #endregion

        #region Сборка запроса

        public void InitRequestDto(AuthRequestDto dto, List<DeviceAuthActionResult> results)
        {
            var settings = AppModel.Settings.GameServer;
            // The locale comes from the game-server credentials when they exist, otherwise from
            // the device settings.
            var deviceLocale = settings == null || settings.Credentials == null ? AppModel.Settings.Device.DeviceLocale : settings.Credentials.Locale;
            lock (_syncObject)
            {
                dto.AppId = BuildSettings.ApplicationId;
                dto.ClientVersion = BuildSettings.ClientVersion;
                dto.DeviceLocale = deviceLocale;
                dto.DeviceAuthState = _state;
                dto.ActionResults = results;
                dto.CurrentLoggedFbUser = AppModel.Social.Facebook.CreateCredentials();
                dto.CurrentLoggedViberUser = AppModel.Social.Viber.CreateCredentials();
            }
        }

        #endregion

        #region Обработка ответов

        /// <summary>
        /// A null return means the response carried no actions. Otherwise the chain drives
        /// processing by calling back into this object's Process for each action.
        /// </summary>
        public AuthActionsChain ProcessResponseDto(AuthResponseDto dto)
        {
            if (dto.Actions == null
                || dto.Actions.Count == 0)
            {
                //нет команд
                return null;
            }

            return new AuthActionsChain(this, dto.Actions);
        }

        void IAuthActionsProcessor.Process(DeviceAuthAction action, AuthActionsChain chain)
        {
            // Each handler checks its own parameter block (SaveState checks the action type
            // instead) and returns false when it does not apply. Because |= does not
            // short-circuit, all eight are tried for every action. A handler that applies must
            // later call Next or Break on the chain, possibly from a callback.
            var processed = false;

            processed |= ProcessReplaceClusterBlock(action, chain);
            processed |= ProcessReplaceConnectionData(action, chain);
            processed |= ProcessReplaceStateTransparendData(action, chain);
            processed |= ProcessSetCluster(action, chain);
            processed |= ProcessAskQuestion(action, chain);
            processed |= ProcessSendToServer(action, chain);
            processed |= ProcessSaveState(action, chain);
            processed |= ProcessCallGameServerMethod(action, chain);

            if (!processed)
            {
                // Types 1000 and above are passed on with a null result so a handler outside this
                // class can deal with them. Lower unknown types break the chain as failed.
                if ((int) action.Type >= 1000)
                {
                    //платформо специфичный обработчик, будет обработан на более высоком уровне
                    chain.Next(null);
                }
                else
                {
                    Log.ErrorFormat("Unknown action: {0}. Processing skipped.", action.Type);
                    chain.Break(true);
                }
            }
        }

        void IAuthActionsProcessor.RestoreState()
        {
            // Replaces the in-memory state with the stored one on the main thread, discarding
            // changes made by actions since the last save.
            AppModel.MainThread.DispatchOrEnqueue("AuthsManager.RestoreState", () =>
                                                                               {
                                                                                   Log.Info("RestoreState");
                                                                                   lock (_syncObject)
                                                                                   {
                                                                                       _state = LoadState();
                                                                                   }
                                                                               });
        }

        void IAuthActionsProcessor.SaveState()
        {
            // Saves the current state on the main thread. Unlike the SaveState action, it does not
            // advance any chain.
            AppModel.MainThread.DispatchOrEnqueue("AuthsManager.SaveState", () =>
                                                                            {
                                                                                Log.Info("SaveState");
                                                                                lock (_syncObject)
                                                                                {
                                                                                    SaveState();
                                                                                }
                                                                            });
        }

        private bool ProcessReplaceClusterBlock(DeviceAuthAction action, AuthActionsChain chain)
        {
            var replaces = action.ReplaceClusterBlockParams;
            if (replaces == null)
            {
                return false;
            }

            Log.Info("Cluster block replaced");

            lock (_syncObject)
            {
                // Mutating actions create an empty state when none exists, so a response can seed
                // state on a device that has none.
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }
                var clusterId = replaces.ClusterId;
                var clusterBlock = replaces.ClusterBlock;
                // The indexer adds the block or replaces the whole stored block, users included.
                _state.ClusterIdToBlock[clusterId] = clusterBlock;
            }
            // Next is called only after the lock is released, so the following action never runs
            // while this handler still holds it.
            chain.Next();

            return true;
        }

        private bool ProcessReplaceConnectionData(DeviceAuthAction action, AuthActionsChain chain)
        {
            var replaces = action.ReplaceConnectionDataParams;
            if (replaces == null)
            {
                return false;
            }
            
            Log.Info("Cluster block replaced");

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }
                var rep = replaces;
                ClusterBlock block;
                // Only the cluster description and its hash are replaced, and the block's guest
                // and non-guest users are kept. A missing block is created empty, so connection
                // data can arrive before any users.
                if (!_state.ClusterIdToBlock.TryGetValue(rep.Cluster.Id, out block))
                {
                    _state.ClusterIdToBlock.Add(rep.Cluster.Id, block = new ClusterBlock());
                }
                block.Cluster = rep.Cluster;
                block.ClusterHash = rep.ClusterHash;
            }
            chain.Next();

            return true;
        }

        private bool ProcessReplaceStateTransparendData(DeviceAuthAction action, AuthActionsChain chain)
        {
            var replaces = action.ReplaceStateTransparendDataParams;
            if (replaces == null)
            {
                return false;
            }
            
            Log.Info("Cluster block replaced");

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }
                var rep = replaces;
                // The transparent data is replaced as a whole, not merged.
                _state.TransparentData = rep.TransparentData;
            }
            chain.Next();

            return true;
        }

        private bool ProcessSetCluster(DeviceAuthAction action, AuthActionsChain chain)
        {
            var setCluster = action.SetClusterParams;
            if (setCluster == null)
            {
                return false;
            }

            Log.InfoFormat("Cluster setted to: {0}", setCluster.ClusterId);
            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }
                // The new current cluster becomes the default for GetClusterBlock, so GetCurrent,
                // GetCurrentClusterId and the game-server call below all follow it.
                _state.CurrentClusterId = setCluster.ClusterId;
            }
            chain.Next();

            return true;
        }

        private bool ProcessAskQuestion(DeviceAuthAction action, AuthActionsChain chain)
        {
            var ask = action.AskQuestionParams;
            if (ask == null)
            {
                return false;
            }

            Log.Info("Ask question");

            // The chain pauses here: this handler returns true without calling Next. The chain
            // resumes only from ResultCallback, or stops as failed from ErrorCallback.
            var askQuestion = new GlobalEventAskQuestion
            {
                Params = ask,
                ResultCallback = answer =>
                                 {
                                     ProcessAskQuestionAnswer(action, chain, answer);
                                 },
                ErrorCallback = () =>
                                {
                                    chain.Break(true);
                                },
            };
            StaticEvent.DispatchEnqueue(askQuestion);
            
            return true;
        }

        private void ProcessAskQuestionAnswer(DeviceAuthAction action, AuthActionsChain chain, QuestionOption answer)
        {
            // The answer's actions are added before the chain advances, so they are already part
            // of it when Next runs. A null answer just advances with no result.
            if (answer != null)
            {
                chain.Extend(answer.Actions);
            }
            //отправляем ответ расширить chain'ом
            if (answer != null && answer.SendResult)
            {
                // A result is reported only when the option asks for it, echoing the question id,
                // the chosen option id and the option's transparent data.
                chain.Next(new DeviceAuthActionResult
                {
                    AskQuestionParams = new AskQuestionResultParams
                    {
                        Id = action.AskQuestionParams.Id,
                        SelectedOptionId = answer.OptionId,
                        TransparentData = answer.TransparentData
                    }
                });
            }
            else
            {
                chain.Next();
            }
        }

        private bool ProcessSendToServer(DeviceAuthAction action, AuthActionsChain chain)
        {
            var sendToServer = action.SendToServerParams;
            if (sendToServer == null)
            {
                return false;
            }

            // The chain advances only from the command's callbacks, so it waits until the server
            // has replied.
            var cmd = new ProcessActionCmd(action, chain);
            cmd
                .SwitchNotifierToSyncMode()
                .IfOk(x =>
                      {
                          // Stop ends the sequence as not failed, Rollback ends it as failed, and
                          // any other value moves on to the next action.
                          switch (x.ResultDto.SequenceAction)
                          {
                              case SequenceAction.Stop:
                                  {
                                      //остановка последовательности действий. теперь нужно передать серверу
                                      //устройства то что мы сделали, чтобы он мог понять удачно мы закончили или нет
                                      chain.Break(false);
                                      break;
                                  }
                              case SequenceAction.Rollback:
                                  {
                                      chain.Break(true);
                                      break;
                                  }
                              default:
                                  {
                                      chain.Next();
                                      break;
                                  }
                          }
                      })
                .IfError(x =>
                         {
                             //чтобы сервер не отправлял заново эти коменды, мы их завершаем с признаком
                             //failed = true
                             chain.Break(true);
                         })
                .Execute();

            return true;
        }

        private bool ProcessSaveState(DeviceAuthAction action, AuthActionsChain chain)
        {
            // Matches on the action type rather than on a parameter block.
            var saveState = action.Type == DeviceAuthActionType.SaveState;
            if (!saveState)
            {
                return false;
            }

            // The chain advances only after the state has been written, and both steps happen on
            // the main thread.
            AppModel.MainThread.DispatchOrEnqueue("AuthsManager.ProcessSaveState", () =>
                                                                                   {
                                                                                       Log.Info("SaveState");
                                                                                       lock (_syncObject)
                                                                                       {
                                                                                           SaveState();
                                                                                       }
                                                                                       chain.Next();
                                                                                   });

            return true;
        }

        private bool ProcessCallGameServerMethod(DeviceAuthAction action, AuthActionsChain chain)
        {
            var call = action.CallGameServerMethodParams;
            if (call == null)
            {
                return false;
            }

            string serverAddress = null;
            lock (_syncObject)
            {
                // The address is the first segment address of the current cluster's connection
                // data, as set by a ReplaceConnectionData action.
                var block = GetClusterBlock();
                if (block != null && block.Cluster != null)
                {
                    serverAddress = block.Cluster.SegmentAddresses.First();
                }
            }

            // Without an address the call is skipped, but the chain still advances so the sequence
            // does not stall.
            if (serverAddress == null)
            {
                Log.Error("CallGameServer skipped. Game server address not set yet.");
                chain.Next();
                return true;
            }

            // Error popups are disabled, and the chain moves on from IfFinished without receiving
            // the call's result.
            var cmd = new CallGameServerCmd(call.Method, call.Data);
            cmd
                .DisableErrorPopup()
                .SetAddress(serverAddress)
                .IfFinished(x =>
                            {
                                chain.Next();
                            })
                .Execute();

            return true;
        }

        #endregion

        #region Api

        public bool HasState()
        {
            lock (_syncObject)
            {
                // False until a state has been loaded, migrated, or created by an action or
                // SetDeviceUser.
                return _state != null;
            }
        }

        /// <summary>
        /// Returns true if user with Guest credentials present in state for cluster by id.
        /// </summary>
        /// <param name="cluster"></param>
        /// <returns></returns>
        public bool HasGuest(int cluster)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(cluster);
                if (block == null)
                {
                    return false;
                }
                return block.Guest != null;
            }
        }

        /// <summary>
        /// Вернет тот канал, который должен определять пользователя по логике порталов.
        /// </summary>
        /// <returns></returns>
        public DeviceUser GetCurrent()
        {
            lock (_syncObject)
            {
                // Resolves the current cluster's block and lets its GetUserByPriority choose among
                // its users. Returns null when there is no state, no current cluster or no block.
                var block = GetClusterBlock();
                if (block == null)
                {
                    return null;
                }

                return block.GetUserByPriority();
            }
        }

        /// <summary>
        /// Id of cluster current user is using.
        /// </summary>
        /// <returns></returns>
        public int? GetCurrentClusterId()
        {
            lock (_syncObject)
            {
                if (_state == null)
                {
                    return null;
                }
                return _state.CurrentClusterId;
            }
        }

        public GameCluster GetCluster(int id)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(id);
                if (block == null)
                {
                    return null;
                }

                return block.Cluster;
            }
        }

        /// <summary>
        /// Вернет тот канал, который должен определять пользователя по логике порталов.
        /// </summary>
        /// <returns></returns>
        public DeviceUser GetDeviceUser(int clusterId)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(clusterId);
                if (block == null)
                {
                    return null;
                }

                return block.GetUserByPriority();
            }
        }

        public void SetDeviceUser(int clusterId, DeviceUser user, bool guest)
        {
            // Must run on the main thread. Besides filling the guest or non-guest slot, it makes
            // clusterId current, creates the block if missing and saves at once. The other slot is
            // left as it was.
            AppModel.MainThread.CheckCurrent();

            lock (_syncObject)
            {
                if (_state == null)
                {
                    _state = new DeviceAuthState();
                }

                _state.CurrentClusterId = clusterId;
                ClusterBlock block;
                if (!_state.ClusterIdToBlock.TryGetValue(clusterId, out block))
                {
                    _state.ClusterIdToBlock.Add(clusterId, block = new ClusterBlock());
                }
                if (guest)
                {
                    block.Guest = user;
                }
                else
                {
                    block.NonGuest = user;
                }

                SaveState();
            }
        }

        public DeviceUser GetGuest(int clusterId)
        {
            lock (_syncObject)
            {
                var block = GetClusterBlock(clusterId);
                if (block == null)
                {
                    return null;
                }

                return block.Guest;
            }
        }

        public List<GameCluster> GetClusters()
        {
            lock (_syncObject)
            {
                if (_state == null)
                {
                    return null;
                }

                // Entries are the blocks' Cluster values, which are null for a block that has no
                // connection data yet. Null is returned only when there is no state at all.
                var clusters = new List<GameCluster>();
                foreach (var i in _state.ClusterIdToBlock)
                {
                    clusters.Add(i.Value.Cluster);
                }
                
                return clusters;
            }
        }

        public int GetUsersCount()
        {
            lock (_syncObject)
            {
                if (_state == null)
                {
                    return 0;
                }

                // Counts cluster blocks that have a user, not users: a block holding both a guest
                // and a non-guest counts once.
                return _state.ClusterIdToBlock.Count(kvp => kvp.Value.GetUserByPriority() != null);
            }
        }

        /// <summary>
        /// Возвращает блок первого валидного юзера в списке 
        /// </summary>
        /// <returns></returns>
        public ClusterBlock GetFirstBlock()
        {
            lock (_syncObject)
            {
                if (_state == null)
                {
                    return null;
                }
                // The first block, in dictionary enumeration order, that has a user by priority is
                // returned.
                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var user = kvp.Value.GetUserByPriority();
                    if (user != null)
                    {
                        return kvp.Value;
                    }
                }
                
                return null;
            }
        }

        /// <summary>
        /// Вернет все кластера и все виды авторизованных пользователей на них
        /// </summary>
        /// <returns></returns>
        public List<int> GetUserClusterIds()
        {
            lock (_syncObject)
            {
                var result = new List<int>();
                // Unlike GetUserIdsByClusters, no state gives an empty list rather than null.
                if (_state == null)
                {
                    return result;
                }
                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var clusterId = kvp.Key;
                    var clusterBlock = kvp.Value;
                    var user = clusterBlock.GetUserByPriority();
                    if (user != null)
                    {
                        result.Add(clusterId);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Вернет все кластера и все виды авторизованных пользователей на них
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, List<string>> GetUserIdsByClusters()
        {
            lock (_syncObject)
            {
                if (_state == null)
                {
                    return null;
                }

                // The guest id comes first, then the non-guest id, so guest 5 and non-guest 7 give
                // ["um5", "um7"]. Users without PrimaryCredentials contribute nothing, and
                // clusters with no ids are left out.
                var dict = new Dictionary<int, List<string>>();
                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var clusterId = kvp.Key;
                    var clusterBlock = kvp.Value;
                    List<string> ids = null;
                    if (clusterBlock.Guest != null && clusterBlock.Guest.Credentials != null)
                    {
                        ids = new List<string>
                              {
                                  CreateSocialId(clusterBlock.Guest.Credentials.Id)
                              };
                    }
                    if (clusterBlock.NonGuest != null && clusterBlock.NonGuest.Credentials != null)
                    {
                        ids = ids ?? new List<string>();
                        ids.Add(CreateSocialId(clusterBlock.NonGuest.Credentials.Id));
                    }
                    if (ids != null)
                    {
                        dict.Add(clusterId, ids);
                    }
                }

                return dict;
            }
        }

        public void AddSuccessfulLogin()
        {
            // Runs on the main thread. The current user moves to the front of LastSuccessfulLogins
            // after any entry with the same AuthKey is removed. Entries without credentials are
            // never removed, and a current user without credentials removes nothing.
            AppModel.MainThread.DispatchOrEnqueue("AuthManager.AddSuccessfulLogin", () =>
                                                                                    {
                                                                                        lock (_syncObject)
                                                                                        {
                                                                                            var accounts = ClientData.LastSuccessfulLogins;
                                                                                            var user = GetCurrent();
                                                                                            if (user == null)
                                                                                            {
                                                                                                Log.Error("Can't add successful login, current user is null!");
                                                                                                return;
                                                                                            }
                                                                                            accounts.RemoveAll(u => user.Credentials != null && u.Credentials != null && user.Credentials.AuthKey == u.Credentials.AuthKey);
                                                                                            accounts.Insert(0, user);
                                                                                            // Only the ten newest entries are kept. With eleven
                                                                                            // entries after the insert, the first ten are kept
                                                                                            // and the oldest is dropped.
                                                                                            if (accounts.Count >= 10)
                                                                                            {
                                                                                                ClientData.LastSuccessfulLogins = accounts.GetRange(0, 10);
                                                                                            }
                                                                                            SaveClientData();
                                                                                        }
                                                                                    });
        }

        public void ChangeEmails(string currentEmail, string newEmail)
        {
            PerformAction(currentEmail, u => u.GlobalCredentials.Email = newEmail);
        }

        public void ResetPasswords(string email)
        {
            // Only the password is cleared; the email stays, so the same user is still found by
            // email afterwards.
            PerformAction(email, u => u.GlobalCredentials.Password = null);
        }

        /// <summary>
        /// Must run on the main thread. Applies the change to every non-guest user, on any cluster,
        /// whose global email matches ignoring case, so "A@x" matches "a@X". Guests and users
        /// without global credentials are skipped, and the state is saved even when nothing
        /// matched.
        /// </summary>
        private void PerformAction(string email, Action<DeviceUser> action)
        {
            AppModel.MainThread.CheckCurrent();

            lock (_syncObject)
            {
                if (_state == null)
                {
                    Log.Error("State is null nothing to change");
                    return;
                }
                if (_state == null)
                {
                    return;
                }
                foreach (var kvp in _state.ClusterIdToBlock)
                {
                    var user = kvp.Value.NonGuest;
                    if (user == null ||
                        user.GlobalCredentials == null)
                    {
                        continue;
                    }
                    if (!string.Equals(user.GlobalCredentials.Email, email, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    action(user);
                }
                SaveState();
            }
        }

        /// <summary>
        /// Prefixes the numeric id, so 42 becomes "um42".
        /// </summary>
        public static string CreateSocialId(long id)
        {
            return string.Format("um{0}", id);
        }

        #endregion

        #region Внутренние методы

        /// <summary>
        /// A null argument means the current cluster. Returns null when there is no state, no
        /// current cluster, or no block for the id. Callers must already hold _syncObject.
        /// </summary>
        private ClusterBlock GetClusterBlock(int? clusterId = null)
        {
            if (_state == null)
            {
                return null;
            }
            clusterId = clusterId == null ? _state.CurrentClusterId : clusterId;
            if (clusterId == null)
            {
                return null;
            }
            ClusterBlock block;
            _state.ClusterIdToBlock.TryGetValue(clusterId.Value, out block);
            if (block == null)
            {
                return null;
            }
            return block;
        }

        private void SaveState()
        {
            if (_state == null)
            {
                Log.Warn("Auth state not saved, it's null");
                return;
            }
            // Written to both stores. LoadState reads local first and falls back to cloud, so the
            // local copy takes precedence.
            AppModel.Settings.Local.Set(StateKey, _state);
            AppModel.Settings.Cloud.Set(StateKey, _state);
        }

        private static DeviceAuthState LoadState()
        {
            return AppModel.Settings.Local.Get<DeviceAuthState>(StateKey, true) ?? AppModel.Settings.Cloud.Get<DeviceAuthState>(StateKey, true);
        }

        private void SaveClientData()
        {
            // A null ClientData removes the record from both stores instead of writing it.
            if (ClientData == null)
            {
                AppModel.Settings.Local.DeleteKey(ClientDataKey);
                AppModel.Settings.Cloud.DeleteKey(ClientDataKey);
                return;
            }
            AppModel.Settings.Local.Set(ClientDataKey, ClientData);
            AppModel.Settings.Cloud.Set(ClientDataKey, ClientData);
        }

        #endregion
    }
}
