/*
 * Error events raised for failed commands, carrying the message, a timeout, the popup kind, the
 * offered buttons and a callback for the chosen result. The auth variant stores its tag and fault
 * directly; the game variant derives both from the attached command and yields null when the
 * command or its response is missing.
 */
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Network.GameServer.Dto;
using System;
using UnityEngine;

namespace Assets.Core.Model.Network.GameServer.Utils {

    public abstract class GlobalEventCmdError
    {
        public CmdErrorMessage Message;
        public int TimeoutMs;
        public bool NativePopup;
        public ErrorDialogResult Buttons = ErrorDialogResult.Continue;
        public Action<ErrorDialogResult> ResultProcessingAction;
    }

    public class GlobalEventAuthCmdError : GlobalEventCmdError
    {
        public string Tag;
        public FaultDto FaultDto;
    }

    public class GlobalEventGameCmdError : GlobalEventCmdError
    {
        public string Tag { get { return Command != null ? Command.Tag : null; } }
        public FaultDto FaultDto { get { return Command != null && Command.Response != null ? Command.Response.FaultDto : null; } }
        public IGameCmd Command;
    }
}
