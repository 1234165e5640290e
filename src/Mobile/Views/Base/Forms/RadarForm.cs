/*
 * Radar form whose Background stub is shown while the form animation runs and hidden when it ends,
 * or hidden at once on open when form animation is turned off.
 */
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Forms.Radar;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Forms
{
	using ViewModel = Assets.Core.ViewModel;

	public class RadarForm : Form<RadarContext>
	{
		public GameObject Background;

		public override ViewModel.FormType Type
		{
			get { return ViewModel.FormType.RadarForm; }
		}

		protected override void OnOpened()
		{
			if (!ViewModel.Common.Navigation.FormsController.EnableFormAnimation)
				HideStub();
		}

		protected override void OnAnimationStarted()
		{
			ShowStub();
		}

		protected override void OnAnimationEnded()
		{
			HideStub();
		}

		/// <summary>
		/// Background is optional; Unity's object check skips toggling when it is unassigned or
		/// destroyed.
		/// </summary>
		protected void HideStub()
		{
			if (Background)
				Background.SetActive(false);
		}

		protected void ShowStub()
		{
			if (Background)
				Background.SetActive(true);
		}
	}
}
