using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Errors;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Runs user commands one after another under the user edit guard: each is validated and
    /// applied locally and then sent, and undone if the server refuses it. While any command is
    /// on its way, clickers wait (ClickersBlocked); while a command that blocks the UI is, the UI
    /// waits (Blocked).
    /// </summary>
    public static class UserEditCmdQueue
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly object SyncObject = new object();
        private static readonly Queue<IUserEditCmdQueueable> Pending = new Queue<IUserEditCmdQueueable>();
        private static readonly List<IUserEditCmdQueueable> Running = new List<IUserEditCmdQueueable>();
        private static UserEditState _state;

        /// <summary>
        /// Set while this thread runs the queue, so a command enqueued from inside another one
        /// runs right after it instead of in the middle of it.
        /// </summary>
        [ThreadStatic]
        private static bool _processing;

        public static event Action<UserEditState> StateChanged;

        public static void Enqueue(IUserEditCmdQueueable cmd)
        {
            lock (SyncObject)
                Pending.Enqueue(cmd);
            UpdateState();
            Process();
        }

        /// <summary>
        /// Called by a command once the server answered it.
        /// </summary>
        public static void Finished(IUserEditCmdQueueable cmd)
        {
            lock (SyncObject)
                Running.Remove(cmd);
            UpdateState();
        }

        /// <summary>
        /// Called by a command the server refused: its local changes are undone.
        /// </summary>
        public static void Failed(IUserEditCmdQueueable cmd)
        {
            try
            {
                using (AppModel.EditUserOrUseCurrent())
                    cmd.UndoImpl();
            }
            catch (Exception e)
            {
                Log.Error("Undo failed", e);
            }
            Finished(cmd);
        }

        private static void Process()
        {
            if (_processing)
                return;
            _processing = true;
            try
            {
                while (true)
                {
                    IUserEditCmdQueueable cmd;
                    lock (SyncObject)
                    {
                        if (Pending.Count == 0)
                            break;
                        cmd = Pending.Dequeue();
                        Running.Add(cmd);
                    }
                    Execute(cmd);
                }
            }
            finally
            {
                _processing = false;
            }
            UpdateState();
        }

        /// <summary>
        /// A command that fails its checks is cancelled and never sent.
        /// </summary>
        private static void Execute(IUserEditCmdQueueable cmd)
        {
            try
            {
                using (AppModel.EditUserOrUseCurrent())
                    cmd.ExecuteImpl();
                return;
            }
            catch (ClientLogicException e)
            {
                Log.WarnFormat("{0}: cancelled - {1} ({2})", cmd.GetType().Name, e.Message, e.Code);
            }
            catch (Exception e)
            {
                Log.Error(string.Format("{0}: cancelled", cmd.GetType().Name), e);
            }
            lock (SyncObject)
                Running.Remove(cmd);
            cmd.CancelImpl();
        }

        private static void UpdateState()
        {
            UserEditState state;
            lock (SyncObject)
            {
                state = UserEditState.Unblocked;
                foreach (var cmd in Pending)
                    state = Stricter(state, cmd);
                foreach (var cmd in Running)
                    state = Stricter(state, cmd);
                if (state == _state)
                    return;
                _state = state;
            }
            var handler = StateChanged;
            if (handler != null)
                handler(state);
        }

        private static UserEditState Stricter(UserEditState state, IUserEditCmdQueueable cmd)
        {
            return cmd.IsUiBlocker ? UserEditState.Blocked : (state == UserEditState.Blocked ? state : UserEditState.ClickersBlocked);
        }
    }
}
