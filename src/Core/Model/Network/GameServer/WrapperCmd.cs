/*
 * Base for commands that wrap an input DTO and produce a result or fault DTO, with fluent
 * registration of lifecycle callbacks. The non-generic and single-argument forms fill the missing
 * type arguments with Void. Each If* method forwards to the command's own notifier, whose
 * once-only rule means a second handler for the same event throws. Subclasses implement Execute
 * and raise the notifier events.
 */
using System;
using Assets.Core.Model.Network.GameServer.Dto;
using Assets.Core.Model.Network.GameServer.Utils;
using Assets.Core.Model.Network.HttpServer;

namespace Assets.Core.Model.Network.GameServer {

    public abstract class WrapperCmd : WrapperCmd<Void, Void>
    {
        protected WrapperCmd(string commandName)
            : base(commandName)
        {
        }
    }

    public abstract class WrapperCmd<TOutput> : WrapperCmd<Void, TOutput>
    {
        protected WrapperCmd(string commandName)
            : base(commandName)
        {
        }
    }

    public abstract class WrapperCmd<TInput /* Dto to send */, TOutput /* Dto received */> : ICmd, IHttpCmd
    {
        public TInput Dto { get; protected set; }
        public TOutput ResultDto { get; protected set; }
        public FaultDto FaultDto { get; protected set; }

        protected readonly CmdNotifier<WrapperCmd<TInput, TOutput>> Notifier;

        public string Tag { get { return _tag; } }

        private readonly string _tag;

        protected WrapperCmd(string commandName) {
            _tag = commandName;
            // The notifier is built here, so its main-thread mode follows the thread that created
            // the command, not the one that executes it.
            Notifier = new CmdNotifier<WrapperCmd<TInput, TOutput>>(this);
        }

        public abstract void Execute();

        /// <summary>
        /// Commands cannot be aborted unless a subclass overrides this.
        /// </summary>
        public virtual void Abort() {
            throw new NotSupportedException();
        }

        public WrapperCmd<TInput, TOutput> IfStarting(Action handler) {
            // Parameterless handlers are wrapped in a lambda that ignores the command argument;
            // every If* pair follows this pattern.
            return IfStarting(cmd => handler.Invoke());
        }

        public WrapperCmd<TInput, TOutput> IfStarting(Action<WrapperCmd<TInput, TOutput>> handler) {
            Notifier.SetOnStarting(handler);
            return this;
        }

        public WrapperCmd<TInput, TOutput> IfRequestStart(Action handler) {
            return IfRequestStart(cmd => handler.Invoke());
        }

        public WrapperCmd<TInput, TOutput> IfRequestStart(Action<WrapperCmd<TInput, TOutput>> handler) {
            Notifier.SetOnRequestStart(handler);
            return this;
        }

        public WrapperCmd<TInput, TOutput> IfOk(Action handler) {
            return IfOk(cmd => handler.Invoke());
        }

        public WrapperCmd<TInput, TOutput> IfOk(Action<WrapperCmd<TInput, TOutput>> handler) {
            Notifier.SetOnOk(handler);
            return this;
        }

        public WrapperCmd<TInput, TOutput> IfError(Action handler) {
            return IfError(cmd => handler.Invoke());
        }

        public WrapperCmd<TInput, TOutput> IfError(Action<WrapperCmd<TInput, TOutput>> handler) {
            Notifier.SetOnError(handler);
            return this;
        }

        public WrapperCmd<TInput, TOutput> IfFinished(Action handler) {
            return IfFinished(cmd => handler.Invoke());
        }

        public WrapperCmd<TInput, TOutput> IfFinished(Action<WrapperCmd<TInput, TOutput>> handler) {
            Notifier.SetOnFinished(handler);
            return this;
        }

        /// <summary>
        /// Only affects events raised after the call, making each later callback run on the raising
        /// thread.
        /// </summary>
        public WrapperCmd<TInput, TOutput> SwitchNotifierToSyncMode() {
            Notifier.SwitchToSyncMode();
            return this;
        }
    }
}
