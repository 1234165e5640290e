using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Context of a form: the title and help texts of its header, and the back and close buttons.
	/// </summary>
	public class FormContext : RefreshableContext
	{
		public readonly StringProperty TitleText = new StringProperty();
		public readonly StringProperty HelpText = new StringProperty();
		public readonly StringProperty ExtraHelpText = new StringProperty();
		/// <summary>
		/// Whether the header shows the back button.
		/// </summary>
		public readonly BoolProperty CanGoBack = new BoolProperty();

		public virtual void OnBackClick()
		{
			AppViewModel.Forms.OpenPrevious();
		}

		public virtual void Close()
		{
			AppViewModel.Forms.Close();
		}
	}
}
