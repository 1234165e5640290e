/*
 * Shows one support ticket post as a chat message row and lets the user open its first attachment
 * or send a rating. Set copies the post's fields into bindable properties and, for survey
 * comments, prepares the star rating through the overridable InitRateContext. OnAttachClick and
 * OnRateSend later act on the stored post, so Set must run first.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.MailDialog;
using KayakoRestApi.Core.Tickets;

namespace Assets.Mobile.ViewModel.Base.Forms.Faq
{
	public class SupportDialogListItem : MessageListItem, ISettableContext<TicketPost>
	{
		protected TicketPost Post;

		public readonly BoolProperty HasAttachments = new BoolProperty();
		public readonly BoolProperty IsSurveyComment = new BoolProperty();
		public readonly StringProperty Comment = new StringProperty();
		public readonly BoolProperty IsRated = new BoolProperty();
		public readonly StarsHolderContext RateContext = new StarsHolderContext();

		public void Set(TicketPost post)
		{
			if (post == null) return;

			this.Post = post;

			// Cleared on each Set so a reused row does not keep a comment typed for an earlier
			// post.
			this.Comment.Set(null);

			this.IsNpcMessage.Set(post.IsAdministrator);
			this.MessageTime.Set(Localizer.GetLocalDateTimeString(post.DateTime, true, " "));
			// The owner flag is the inverse of the administrator flag, so staff posts are not
			// shown as the user's own.
			this.MessageOwner.Set(!this.IsNpcMessage);
			this.HasAttachments.Set(post.HasAttachments);
			this.IsSurveyComment.Set(post.IsSurveyComment);
			// A survey comment whose contents are exactly "-" shows no message text.
			this.MessageText.Set(post.IsSurveyComment && post.Contents != null && post.Contents.Equals("-") ? null : post.Contents);
			if (this.IsSurveyComment)
			{
				// Post is assigned above, so overrides of InitRateContext can read it; the stored
				// rating is applied only after initialisation.
				InitRateContext();
				this.RateContext.Rating.Set(Post.Rating);
			}
			this.IsRated.Set(post.Id != 0);
		}

		public virtual void InitRateContext()
		{
			this.RateContext.Init(5, true);
		}

		public void OnAttachClick()
		{
			if (Post == null || !Post.HasAttachments) return;
			var attachment = Post.Attachments[0];
			AppViewModel.KayakoSupport.LoadAttachment(attachment.Id, attachment.TicketPostId, attachment.TicketId, () => AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-permissionsNotGranted"), DialogResult.Ok, buttonColor: ButtonColor.Red));
		}

		public void OnRateSend()
		{
			this.Comment.Set(this.Comment.Value != null ? this.Comment.Value.Trim() : string.Empty);
			if (!this.RateContext.IsCorrectRating)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-supportDialogForm-invalidRating"), DialogResult.Ok, buttonColor: ButtonColor.Red);
				return;
			}

			AppViewModel.KayakoSupport.RateTicket(Post.RateTicketId, RateContext.Rating, this.Comment);
			this.Comment.Set(string.Empty);
		}
	}
}
