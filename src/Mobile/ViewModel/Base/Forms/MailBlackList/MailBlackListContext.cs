/*
 * Lists the users on the player's mail black list. Refresh builds one row per blocked id and hands
 * each row MarkAsDirty as its callback, so removing a user runs Refresh again. The black list's
 * change event also triggers a rebuild.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.MailBlackList
{
    /// <summary>
    /// The players whose mail the user blocks, opened from the conversations tab.
    /// </summary>
    public class MailBlackListContext : FormContext
    {
        public readonly ContextList<BlackListItemContext> BlackList = new ContextList<BlackListItemContext>();
        public readonly BoolProperty IsEmpty = new BoolProperty();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-mailBlackListForm-formTitle");
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Messages.OnBlackListChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            // Every refresh rebuilds all rows from the current ids, in the black list's order.
            BlackList.Set(user.Messages.BlackList.Select(userId => new BlackListItemContext.Params
            {
                UserId = userId,
                Callback = MarkAsDirty
            }).ToList());
            // Checked after the list is set, so it counts the new rows.
            IsEmpty.Set(BlackList.Count == 0);
        }
    }
}
