/*
 * Defines the top-level log entry, serialized with short JSON keys. Each static factory fills
 * exactly one payload, either NetworkError or Message, and leaves Id, Time, UserId and
 * UserSocialId unset. The start and end factories record only one edge of an unreachable period.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Helpers;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Common.Logging.Records {
    public class ClientLogRecord {
        [Json("i")]
        public string Id;
        
        [Json("t")]
        public DateTime Time;

        [Json("u")]
        public long? UserId;
        
        [Json("s")]
        public string UserSocialId;

        [Json("ne")]
        public LogRecordNetworkError NetworkError;
        
        [Json("ms")]
        public LogRecordMessage Message;


        // --------------------------- CONSTRUCTOR ---------------------------
        
        public ClientLogRecord() {}

        public static ClientLogRecord FromNetworkErrorEnd(DateTime endTime) {
            return new ClientLogRecord
            {
                NetworkError = new LogRecordNetworkError 
                {
                    UnreachableEndTime = endTime,
                }
            };
        }
        
        public static ClientLogRecord FromNetworkErrorStart(DateTime startTime) {
            return new ClientLogRecord
            {
                NetworkError = new LogRecordNetworkError 
                {
                    UnreachableStartTime = startTime,
                }
            };
        }
        
        public static ClientLogRecord FromNetworkError(NetworkState state, LogCommandResult command, List<LogTestResult> tests) {
            return new ClientLogRecord 
            {
                NetworkError = new LogRecordNetworkError
                {
                    ActiveGameCommands = GameCmdCoordinator.GetRunningCommands(),
                    DeviceNetworkState = state,
                    Command = command,
                    Tests = tests
                }
            };
        }
        
        public static ClientLogRecord FromMessage(string message)
        {
            return new ClientLogRecord {Message = new LogRecordMessage{Message = message}};
        }
        
    }
}
