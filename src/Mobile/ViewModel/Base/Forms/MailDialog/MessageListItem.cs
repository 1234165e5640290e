using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.MailDialog
{
    /// <summary>
    /// One message of a conversation: its time and text, whether the user wrote it, whether it
    /// comes from the game (sender 0), and the sender's alliance emblem. Subclasses fill rows from
    /// other sources too.
    /// </summary>
    public class MessageListItem : SimpleContext, ISettableContext<Message>
    {
        public readonly StringProperty MessageTime = new StringProperty();
        public readonly StringProperty MessageText = new StringProperty();
        public readonly BoolProperty MessageOwner = new BoolProperty();
        public readonly BoolProperty IsNpcMessage = new BoolProperty();
        public readonly BoolProperty IsAllainceMessage = new BoolProperty();
        public readonly AllianceEmblemContext AllianceEmblem = new AllianceEmblemContext();

        public virtual void Set(Message message)
        {
            var userIdFrom = message.Body.UserIdFrom;
            IsNpcMessage.Set(userIdFrom == 0);
            MessageOwner.Set(userIdFrom == AppModel.UserId);
            MessageTime.Set(Localizer.GetLocalDateTimeString(message.Body.Time, true, " "));
            MessageText.Set(MailHelper.GetMessageText(message));

            // The emblem shows only for an alliance whose note is cached.
            var alliance = message.Body.AllianceId.HasValue ? AppModel.AllianceNotes[message.Body.AllianceId.Value] : null;
            if (alliance != null)
                AllianceEmblem.Set(alliance.Logo, alliance.Id, alliance.Name);
            IsAllainceMessage.Set(alliance != null);
        }
    }
}
