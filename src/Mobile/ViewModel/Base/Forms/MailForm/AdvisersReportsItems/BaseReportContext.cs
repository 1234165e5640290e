/*
 * Holds the bindable state of one adviser report row in the mail form and carries out the row's
 * actions. Set fills the properties from a message. MarkAsRead, Delete and ShowDetails then act on
 * the user model through the stored MessageId. Subclasses extend Set and override the virtual
 * actions.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Messages.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems
{
	public class BaseReportContext : SimpleContext, ISettableContext<BaseReportContext.Parameters>
	{
		public readonly LongProperty MessageId = new LongProperty();
		public readonly BoolProperty IsRead = new BoolProperty();

		public readonly BoolProperty IsInEditMode = new BoolProperty();

		public readonly IntProperty ReportType = new IntProperty();
		public readonly StringProperty DateTime = new StringProperty();
		public readonly StringProperty Message = new StringProperty();
		public readonly BoolProperty ShowPointer = new BoolProperty();

		public class Parameters
		{
			public int Index;
			public Message Message;
			public string DayFormat;
		}

		public virtual void Set(BaseReportContext.Parameters value)
		{
			// A null value leaves every property unchanged, edit mode included.
			if (value == null)
				return;

			UpdateEditMode();
			DateTime.Set(Localizer.GetLocalDateTimeString(value.Message.Body.Time, false, " ", null, value.DayFormat));
			MessageId.Set(value.Message.Header.Id);
			IsRead.Set(value.Message.Header.IsRead);
			Message.Set(AdvisersReportHelper.GetReportText(value.Message));
		}

		public virtual void UpdateEditMode()
		{
			// Reads the shared mail-form flag, so every row follows the same edit state unless the
			// bool overload sets one row directly.
			IsInEditMode.Set(MailBaseContext.MessagesEditModeEnabled);
		}

		public void UpdateEditMode(bool isEditMode)
		{
			IsInEditMode.Set(isEditMode);
		}
		public virtual void MarkAsRead()
		{
			// The model is written only when the row is not yet read and AppModel.IsActive. The
			// local flag is set to true in every case, so the row shows as read even when no model
			// call was made.
			if (!IsRead && AppModel.IsActive)
			{
				using (var editUser = AppModel.EditUser())
				{
					editUser.Messages.MarkMessageAsRead(MessageId);	
				}
			}
			IsRead.Set(true);	
		}

		public virtual void Delete()
		{
			using (var editUser = AppModel.EditUser())
			{
				editUser.Messages.RemoveMessage(MessageId);
			}
		}

		public virtual void SetPointerVisibility(bool active)
		{
			ShowPointer.Set(active);
		}

		public virtual void ShowDetails()
		{
			MarkAsRead();
		}
	}
}
