/*
 * Records free gifts sent to social ids so that each id is sent to at most once per day. PreEdit
 * adds unseen receivers to SentToSocialIdsToday ahead of the reply and remembers them in _added.
 * Edit reconciles that set with the list of ids the server returns, and Undo removes the early
 * additions. Recipient-change events are queued only when the set actually changed.
 */
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Stats.Commands
{
    public class SendFreeGiftsCmd : UserEditCmd<SendFreeGiftsCmd.Input, List<string>>
    {
        /// <summary>
        /// Receivers added by PreEdit; Edit and Undo both compare against this list.
        /// </summary>
        private List<string> _added;

        public SendFreeGiftsCmd(List<string> recivers, bool sendBack, string baseRequestId)
        {
            const string name = "SendFreeGifts";
            var input = new Input { Receivers = recivers, SendBack = sendBack, BaseRequestId = baseRequestId };
            Init(name, input);
        }

        protected override void PreEdit(UserEditGuard user, Input input)
        {
            _added = new List<string>();            

            foreach (var receiver in input.Receivers)
            {
                // A duplicate within Receivers is also skipped, because its first occurrence is
                // already in the set by then.
                if (user.Stats.FreeGifts.SentToSocialIdsToday.Contains(receiver)) 
                {
                    continue;
                }
            
                user.Stats.FreeGifts.SentToSocialIdsToday.Add(receiver);
                _added.Add(receiver);
            }
            
            if (_added.Count > 0)
            {
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
            }
        }

        protected override void Edit(UserEditGuard user, Input input, List<string> output)
        {
            var removeEvent = false;
            var addEvent = false;

            foreach (var add in _added) 
            {
                // An early addition that the server did not confirm is taken back; with _added {a,
                // b} and output {a, c}, b is removed and c is added.
                if (!output.Contains(add)) 
                {
                    removeEvent = true;
                    user.Stats.FreeGifts.SentToSocialIdsToday.Remove(add);
                }
            }
            
            foreach (var removeId in output)
            {
                // Ids the server reports that PreEdit did not add are added now.
                if (!_added.Contains(removeId)) 
                {
                    addEvent = true;
                    user.Stats.FreeGifts.SentToSocialIdsToday.Add(removeId);
                }
            }
            
            if (removeEvent || addEvent)
            {
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
            }
        }

        protected override bool Undo(UserEditGuard user, Input input)
        {
            foreach (var toRemove in _added)
            {
                user.Stats.FreeGifts.SentToSocialIdsToday.Remove(toRemove);
            }

            if (_added.Count > 0)
            {
                user.Stats.OnFreeGiftRecipientsChanged.Enqueue();
            }

            return false;
        }

        public class Input
        {
            [JsonAttribute("u")]
            public List<string> Receivers;

            [JsonAttribute("b")]
            public bool SendBack = false;

            [JsonAttribute("r")]
            public string BaseRequestId;
        }
    }
}
