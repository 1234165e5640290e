/*
 * Sends a batch of trigger events to the server under NotifyAboutClientEvent and, on success, logs
 * which event types went out. TriggerManager.SendEvents builds it from the queued events.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Triggers.Data;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Triggers.Commands
{
    public class SendTriggerEventsCmd : GameCmdNoResult<SendTriggerEventsCmd.Input>
    {
        public class Input
        {
            [JsonAttribute("l")]
            public List<TriggerEvent> Events;
        }

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public SendTriggerEventsCmd(List<TriggerEvent> events)
        {
            string uri = "NotifyAboutClientEvent";

            var parameter = new Input
            {
                Events = events,
            };

            Init(uri, parameter);
        }

        protected override void OnOk()
        {
            // Request.Dto is the Input given to Init, so this is the same list that was sent.
            List<TriggerEvent> triggerEvents = Request.Dto.Events;

            if (triggerEvents == null || triggerEvents.Count == 0)
            {
                Log.Error("SendTriggerEventsToServer with no events called");
                return;
            }

            // Types are joined with a trailing space, so events of OutOfWorkers and BoostResearch
            // log as "OutOfWorkers BoostResearch ".
            var types = new StringBuilder();
            foreach (var triggerEvent in triggerEvents)
            {
                types.AppendFormat("{0} ", triggerEvent.EventType);
            }

            Log.InfoFormat("SendTriggerEventToServer - [OK]. Event types sent - {0}", types.ToString());
        }
    }
}
