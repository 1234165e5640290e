/*
 * Runs a support-service request away from the caller. Execute signals start and queues Start on
 * the thread pool. Start runs the subclass Action, then reports OK or error through the inherited
 * Notifier, always followed by finished.
 */
using System;
using System.Threading;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;

namespace Assets.Core.Dependencies.Kayako.Commands
{
    public abstract class BaseKayakoCmd : WrapperCmd
    {
        protected abstract void Action();

        protected BaseKayakoCmd(string commandName) : base(commandName)
        {
        }

        protected virtual void OnError(FaultDto dto)
        {
        }

        public override void Execute()
        {
            Notifier.OnStarting();
            ThreadPool.QueueUserWorkItem(Start);
        }

        private void Start(object o)
        {
            try
            {
                Action();
                Notifier.OnOk();
                Notifier.OnFinished();
            }
            catch (Exception e)
            {
                // FaultDto is stored before OnError runs, so both the subclass hook and the
                // notifier listeners can read the exception.
                FaultDto = new FaultDto(e);
                OnError(FaultDto);
                Notifier.OnError();
                Notifier.OnFinished();
            }
        }
    }
}
