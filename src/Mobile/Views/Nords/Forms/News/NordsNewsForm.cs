/*
 * Form view bound to NordsNewsContext that reports FormType.NewsForm as its type.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Nords.Forms.News;
using JetBrains.Annotations;

namespace Assets.Mobile.Views.Nords.Forms.News
{
	public class NordsNewsForm : Form<NordsNewsContext>
	{
		public override FormType Type
		{
			get { return FormType.NewsForm; }
		}
	}
}
