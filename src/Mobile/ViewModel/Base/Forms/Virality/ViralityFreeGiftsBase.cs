/*
 * Shared base for the two free-gift lists, holding the selectable rows and flags saying whether
 * any real row exists, any row is selected and all real rows are selected. Subscribe hands the
 * free-gift, gift-recipient and user-note change events to the Subscriber, and Refresh only
 * forwards to OnRefreshed, where subclasses rebuild Items. A subclass must call
 * UnsubscribeFromItems before replacing Items and SubscribeToItems afterwards, so that each row's
 * SelectionChanged runs CheckSelection. Subclasses end the list with a dummy row, which
 * CheckSelection leaves out when it decides whether every row is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.SocialInteraction.Facebook;
using Assets.Core.Model.Common.SocialInteraction.Facebook.Commands;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Misc.FreeGifts;
using Assets.Core.Model.Gameplay.Stats.Commands;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.Virality
{
    /// <summary>
    /// Pairs a friend's Facebook note with the user note looked up by that friend's social id. The
    /// friends tab uses it for its rows.
    /// </summary>
    public class ViralityGiftNoteInformation
    {
        public ViralityGiftNoteInformation(FacebookNote note, UserNote userNote)
        {
            Note = note;
            UserNote = userNote;
        }

        public FacebookNote Note { get; private set; }
        public UserNote UserNote { get; private set; }
    }

    /// <summary>
    /// Pairs the reading user with one received free gift. The given-gifts tab uses it for its
    /// rows.
    /// </summary>
    public class ViralityGiftUserInformation
    {
        public ViralityGiftUserInformation(UserReadGuard user, FreeGift gift)
        {
            User = user;
            Gift = gift;
        }

        public UserReadGuard User { get; private set; }
        public FreeGift Gift { get; private set; }
    }

    public class ViralityGiftsBase : RefreshableContext
    {
        public readonly BoolProperty HasItems = new BoolProperty();
        public readonly BoolProperty HasSelectedItems = new BoolProperty();
        /// <summary>
        /// Starts as true, before any rows exist. The first CheckSelection after a refresh replaces
        /// this value.
        /// </summary>
        public readonly BoolProperty AllSelected = new BoolProperty(true);
        public readonly ContextList<FreeFBGiftItem> Items = new ContextList<FreeFBGiftItem>();

        protected override void EnableChildren()
        {
            if (Items != null)
                Items.Enable();
        }

        protected override void DisableChildren()
        {
            if (Items != null)
                Items.Disable();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Stats.OnFreeGiftsChanged);
            Subscriber.Enable(user.Stats.OnFreeGiftRecipientsChanged);
            Subscriber.Enable(AppModel.UserNotes.NotesChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            OnRefreshed(user);
        }

        protected virtual void OnRefreshed(UserReadGuard user)
        {
        }

        protected void SubscribeToItems()
        {
            foreach (var item in Items)
            {
                item.SelectionChanged += CheckSelection;
            }
        }

        protected void UnsubscribeFromItems()
        {
            foreach (var item in Items)
            {
                // Detaches the handler before Items is replaced. Without this, a row kept across
                // refreshes would get the handler a second time.
                item.SelectionChanged -= CheckSelection;
            }
        }

        public void CheckSelection()
        {
            var selectedCount = Items.List.Count(g => g.Selected);
            HasSelectedItems.Set(selectedCount > 0);
            // Dummy rows are subtracted from the count. For example, three real rows plus the
            // dummy give Count 4 minus 1, so three selected rows set AllSelected.
            AllSelected.Set(selectedCount == Items.Count - Items.List.Count(i => i.IsDummy));
        }

        public void SelectAll()
        {
            // The flag is flipped first and then pushed to every row. CheckSelection then
            // recomputes both flags from the rows' actual Selected values.
            AllSelected.Set(!AllSelected.Value);

            foreach (var item in Items)
            {
                item.SetItemSelection(AllSelected.Value);
            }

            CheckSelection();
        }
    }
}
