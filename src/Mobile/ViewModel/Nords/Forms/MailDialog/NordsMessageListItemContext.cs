/*
 * Fills one mail-dialog row from a message: its NPC and owner flags, its colored local time, its
 * text and, where one is attached, the alliance emblem.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Nords.Forms.MailDialog
{
    public class NordsMessageListItemContext : MessageListItem
    {
        public override void Set(Message message)
        {
            var Time = message.Body.Time;
            // A sender id of 0 marks an NPC message, while a null sender id does not.
            IsNpcMessage.Set(message.Body.UserIdFrom == 0 && message.Body.UserIdFrom != null);
            var MessageTimeColor = Localizer.Instance.Localize("controls-textColorCode-mainWhiteColor");
            var MessageTimeColor2 = Localizer.Instance.Localize("controls-textColorCode-timeColor");
            // The main color entry serves as a format string, and the local date-time text, itself
            // using the time color, is inserted into it.
            MessageTime.Set(string.Format(MessageTimeColor,
                Localizer.GetLocalDateTimeString(Time, true, " ", null, MessageTimeColor2)));
            MessageText.Set(MailHelper.GetMessageText(message));
            // The row belongs to the current user when the sender id equals AppModel.UserId.
            MessageOwner.Set(message.Body.UserIdFrom == AppModel.UserId && message.Body.UserIdFrom != null);

            if (!message.Body.AllianceId.HasValue)
            {
                IsAllainceMessage.Set(false);
            }
            else
            {
                // If no alliance note is found for the id, the alliance flag is cleared and no
                // emblem is set.
                var allaince = AppModel.AllianceNotes[message.Body.AllianceId.Value];

                if (allaince != null)
                {
                    AllianceEmblem.Set(allaince.Logo, allaince.Id, allaince.Name);
                    IsAllainceMessage.Set(true);
                }
                else
                {
                    IsAllainceMessage.Set(false);
                }
            }
        }
    }
}
