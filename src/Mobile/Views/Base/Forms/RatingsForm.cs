/*
 * Ratings form view over RatingsContext; it only reports FormType.RatingsForm and inherits the
 * rest.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Ratings;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class RatingsForm : Form<RatingsContext>
	{
		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.RatingsForm; }
		}
	}
}
