/*
 * Holds the network-error payload. Which fields are set depends on the ClientLogRecord factory
 * used. The nullable types let unset fields stay null rather than take default values.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Dependencies.Helpers;
using Json;

namespace Assets.Core.Model.Common.Logging.Records
{
    public class LogRecordNetworkError 
    {
        [Json("a")]
        public string[] ActiveGameCommands;

        [Json("c")]
        public LogCommandResult Command;
        
        [Json("t")]
        public List<LogTestResult> Tests;
        
        [Json("d")]
        public NetworkState? DeviceNetworkState;
        
        [Json("k")]
        public DateTime? UnreachableStartTime;

        [Json("l")]
        public DateTime? UnreachableEndTime;
    }
}
