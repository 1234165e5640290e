using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Core.Dependencies.Logging;
using UnityEngine;

namespace Assets.Core.Model.Network.GameServer
{
    /// <summary>
    /// Tracks the running commands of the current session. AbortCommands moves to a new session so
    /// that late replies from aborted commands are ignored. It also blocks new starts until the old
    /// commands finish or the timeout passes.
    /// </summary>
    public static class GameCmdCoordinator
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly TimeSpan AbortTimeout = TimeSpan.FromSeconds(45);
        /// <summary>
        /// Signalled while no tracked command is running; it starts out signalled.
        /// </summary>
        private static readonly ManualResetEvent AbortEvent = new ManualResetEvent(true);

        private static readonly object SyncObject = new object();
        private static readonly List<IGameCmd> RunningCommands = new List<IGameCmd>();
        private static volatile bool _commandsStartBlocked;
        private static volatile int _session;

        public static bool TryAddCommand(IGameCmd command)
        {
            try
            {
                lock (SyncObject)
                {
                    // Session-ignoring commands are never listed or blocked, and they always count
                    // as current.
                    if (command.IgnoreSession)
                        return true;

                    if (_commandsStartBlocked)
                        return false;
                    command.Session = _session;
                    RunningCommands.Add(command);

                    if (RunningCommands.Count > 0)
                        AbortEvent.Reset();

                    return true;
                }
            }
            catch (Exception e)
            {
                Log.Error("TryAddCommand() exception", e);
                // If tracking fails, the command is allowed to run rather than being blocked.
                return true;
            }
        }


        public static void RemoveCommand(IGameCmd command)
        {
            try
            {
                lock (SyncObject)
                {
                    if (command.IgnoreSession)
                        return;

                    if (!RunningCommands.Remove(command))
                        Log.Error("GameCmdCoordinator.RemoveCommand: can't remove command from list");

                    if (RunningCommands.Count == 0)
                        AbortEvent.Set();
                }
            }
            catch (Exception e)
            {
                Log.Error("RemoveCommand() exception", e);
            }
        }

        public static void AbortCommands()
        {
            try
            {
                IGameCmd[] temp;
                lock (SyncObject)
                {
                    // The session is bumped under the lock before any abort, so a callback
                    // arriving afterwards sees a stale session.
                    _session++;
                    _commandsStartBlocked = true;
                    temp = RunningCommands.ToArray();
                }

                // Aborts run outside the lock on a snapshot, because finishing commands remove
                // themselves from the list.
                foreach (IGameCmd cmd in temp)
                    cmd.Abort();

                // Blocks the calling thread for up to 45 s until the list empties.
                if (!AbortEvent.WaitOne(AbortTimeout))
                    Log.Error("GameCmdCoordinator.AbortCommands: AbortEvent timeout");
            }
            catch (Exception e)
            {
                Log.Error("AbortCommands() exception", e);
            }
            finally
            {
                // Always runs, even after a timeout: it drops leftover commands and unblocks new
                // starts.
                Reset();
            }
        }

        private static void Reset()
        {
            try
            {
                lock (SyncObject)
                {
                    RunningCommands.Clear();
                    AbortEvent.Set();
                    _commandsStartBlocked = false;
                }
            }
            catch (Exception e)
            {
                Log.Error("Reset() exception", e);
            }
        }


        public static bool IsCurrentSession(IGameCmd command)
        {
            lock (SyncObject)
                return (command.IgnoreSession) || (command.Session == _session);
        }


        public static string[] GetRunningCommands()
        {
            lock (SyncObject)
                return (RunningCommands.Select(c => c.Request.ServerMethod).ToArray());
        }
    }
}
