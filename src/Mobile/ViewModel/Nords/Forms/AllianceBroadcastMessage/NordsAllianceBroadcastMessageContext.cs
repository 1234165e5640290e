/*
 * Alliance broadcast message context that loads the user's messages through the base GetMessages.
 * Each message is bound to a NordsMessageListItemContext in the Messages collection.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage;
using Assets.Mobile.ViewModel.Nords.Forms.MailDialog;

namespace Assets.Mobile.ViewModel.Nords.Forms.AllianceBroadcastMessage
{
    class NordsAllianceBroadcastMessageContext : AllianceBroadcastMessageContext
    {

        protected override void LoadMessages(UserReadGuard user)
        {
            IEnumerable<Message> messages = GetMessages(user);

            Messages.GetSetter(messages)                   
                .Set<NordsMessageListItemContext>();
        }
        
    }
}
