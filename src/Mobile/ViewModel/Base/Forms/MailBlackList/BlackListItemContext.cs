/*
 * One row of the mail black list. Set keeps the blocked user's id and a callback and shows that
 * user's note. The remove click takes the user off the player's black list, then runs the callback
 * so the owning list can rebuild.
 */
using System;
using Assets.Core.Model;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.MailBlackList
{
    /// <summary>
    /// One blocked player; removing them from the black list calls back the list's owner.
    /// </summary>
    public class BlackListItemContext : SimpleContext, ISettableContext<BlackListItemContext.Params>
    {
        public class Params
        {
            public long UserId;
            public Action Callback;
        }

        public readonly UserNoteContext User = new UserNoteContext();

        private long _userId;
        private Action _callback;

        public void Set(Params data)
        {
            _userId = data.UserId;
            _callback = data.Callback;
            User.Set(data.UserId);
        }

        public void OnRemoveClick()
        {
            // The edit sits inside using, so it has ended before the callback runs.
            using (var user = AppModel.EditUser())
                user.Messages.RemoveFromBlackList(_userId);

            // A null callback is allowed and is skipped.
            if (_callback != null)
                _callback();
        }
    }
}
