/*
 * Shows the posts of one support ticket and lets the user reply, attach an image and rate a closed
 * ticket. While enabled it listens to the support service's post, rate, ticket and attachment
 * events; each ticket event rebuilds the list through DummyRefresh, which ignores other tickets. A
 * state change rebuilds the list from the posts already held and asks the service to load posts.
 * OnDisabled removes the subscriptions, drops any pending attachment and empties the list.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Localization;
using Assets.Mobile.ViewModel.Base.Controls;
using KayakoRestApi.Core.Tickets;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using System;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
  using Core = Assets.Core.ViewModel.Common.Contextes.Core;

  public class SupportDialogFormContext : FormContext<Ticket>
  {
    #region Initialize

    public readonly Core.StringProperty Message = new Core.StringProperty();
    public readonly Core.StringProperty RateMessage = new Core.StringProperty();
    public readonly Core.BoolProperty ShowAttach = new Core.BoolProperty();
    public readonly Core.BoolProperty ShowRate = new Core.BoolProperty();
    public readonly Core.StringProperty Comment = new Core.StringProperty();
    /// <summary>
    /// True while the ticket is open; UpdateItemsState refreshes it whenever the list changes.
    /// </summary>
    public readonly Core.BoolProperty IsCanWrtiteNewMessage = new Core.BoolProperty();
    
    public readonly Core.ContextList<SupportDialogListItem> Items = new Core.ContextList<SupportDialogListItem>();
    public readonly StarsHolderContext RateContext = new StarsHolderContext();

    protected override void OnEnabled()
    {
      // Inputs and flags are reset before the subscriptions, so nothing left over from an earlier
      // showing stays on screen.
      TitleText.SetLocalizedValue("forms-supportDialogForm-title");
      Message.Set(string.Empty);
      RateMessage.Set(string.Empty);
      ShowAttach.Set(false);
      ShowRate.Set(false);

      AppViewModel.KayakoSupport.OnPostsUpdated.Subscribe(DummyRefresh);
      AppViewModel.KayakoSupport.OnRateStatusUpdated.Subscribe(DummyRefresh);
      AppViewModel.KayakoSupport.OnTicketUpdated.Subscribe(DummyRefresh);
      AppViewModel.KayakoSupport.OnAttachmentUpdated.Subscribe(AttachmentRefresh);

      // The posts loaded before these subscriptions, and those OnDisabled cleared, show again.
      DummyRefresh(CurrentState.Id);

      UpdateItemsState();
      Items.OnItemsChanged += UpdateItemsState;
    }

    protected override void OnDisabled()
    {
      AppViewModel.KayakoSupport.OnPostsUpdated.Unsubscribe(DummyRefresh);
      AppViewModel.KayakoSupport.OnRateStatusUpdated.Unsubscribe(DummyRefresh);
      AppViewModel.KayakoSupport.OnTicketUpdated.Unsubscribe(DummyRefresh);
      AppViewModel.KayakoSupport.OnAttachmentUpdated.Unsubscribe(AttachmentRefresh);

      AppViewModel.KayakoSupport.ClearAttachment();

      Items.OnItemsChanged -= UpdateItemsState; 
      Items.Clear();
    }

    protected override void OnStateChanged()
    {
      // Posts already held show at once; TryLoadPosts is then asked for this ticket.
      if (CurrentState != null)
      {
        DummyRefresh(CurrentState.Id);
        AppViewModel.KayakoSupport.TryLoadPosts(CurrentState);
      }
    }

    private void DummyRefresh(int id)
    {
      // Events carry a ticket id, and those for any other ticket than the one shown are ignored.
      if (CurrentState == null || CurrentState.Id != id)
      {
        return;
      }

      var posts = AppViewModel.KayakoSupport.GetPostsByTicketId(CurrentState.Id);
      // If no posts are held yet for this ticket, the current list is left untouched.
      if (posts == null)
      {
        return;
      }

      Items.Clear();
      // The rating panel appears only for a closed ticket that still needs a rating, and then
      // starts at five stars.
      ShowRate.Set(CurrentState.IsClosed && CurrentState.NeedRate);
      SetItems(GetItems(posts));
      if (ShowRate)
      {
        RateContext.Init(5, true);
        RateContext.Rating.Set(5);
      }
    }

    private void AttachmentRefresh()
    {
      ShowAttach.Set(AppViewModel.KayakoSupport.HasAttachemt);
    }

    /// <summary>
    /// Each post becomes a list item; a flavour may bind its own item type.
    /// </summary>
    protected virtual void SetItems(IEnumerable<TicketPost> items)
    {
      Items.GetSetter(items).Set<SupportDialogMilitaryListItem>();
    }

    /// <summary>
    /// Passes posts through unchanged and yields nothing for null; an override can filter or
    /// reorder them.
    /// </summary>
    protected virtual IEnumerable<TicketPost> GetItems(IEnumerable<TicketPost> messages)
    {
      if (messages == null)
      {
        yield break;
      }

      foreach (var post in messages)
      {
        yield return post;
      }
    }
    #endregion

    public void OnSend()
    {
      // Trimming first makes whitespace count as empty: an attachment with an empty message raises
      // an error box, an empty message alone is dropped, and a sent message clears the input.
      Message.Set(Message.Value.Trim());
      if(AppViewModel.KayakoSupport.HasAttachemt && string.IsNullOrEmpty(Message))
      {
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-emptyMessageWithAttachment"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return;
			}
			if (string.IsNullOrEmpty(Message))
			{
				return;
			}
      AppViewModel.KayakoSupport.AddPost(CurrentState.Id, Message);
      Message.Set(string.Empty);
    }

    public void OnChooseImage()
    {
      // The callback passed here shows the permission-denied message.
      AppViewModel.KayakoSupport.ChooseAttachment(() =>
      {
				// Not Grant 
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			});
    }

    public void RemoveAttachment()
    {
      AppViewModel.KayakoSupport.ClearAttachment();
    }

    public void UpdateItemsState()
    {
      IsCanWrtiteNewMessage.Set(!CurrentState.IsClosed);
    }

    public void OnRateSend()
    {
      // A null comment becomes empty and others are trimmed; an invalid rating stops with a
      // message, otherwise the rating and comment go to the service and the comment box clears.
      Comment.Set(Comment.Value != null ? Comment.Value.Trim() : string.Empty);
      if (!RateContext.IsCorrectRating)
      {
        AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-invalidRating"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
        return;
      }
      AppViewModel.KayakoSupport.RateTicket(CurrentState.Id, RateContext.Rating, Comment);
      Comment.Set(string.Empty);
    }
  }
}
