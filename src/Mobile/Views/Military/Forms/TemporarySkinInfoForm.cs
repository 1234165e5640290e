/*
 * Declares the form for TemporarySkinInfoFormContext; its Type getter always returns the fixed
 * value FormType.TemporarySkinInfoForm, nothing computed.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Military.Forms.TemporarySkinInfo;

namespace Assets.Mobile.Views.Military.Forms
{
	public class TemporarySkinInfoForm : Form<TemporarySkinInfoFormContext>
	{
		public override FormType Type
		{
			get
			{
				return FormType.TemporarySkinInfoForm;
			}
		}
	}
}
