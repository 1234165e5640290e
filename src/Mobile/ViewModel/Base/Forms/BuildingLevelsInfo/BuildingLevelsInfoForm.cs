/*
 * Binds BuildingLevelsInfoContext to a form reported as FormType.BuildingLevelsInfoForm.
 */
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingLevelsInfo
{
	public class BuildingLevelsInfoForm : Form<BuildingLevelsInfoContext>
	{
		public BuildingLevelsInfoForm()
		{
		}

		public override FormType Type
		{
			get { return FormType.BuildingLevelsInfoForm; }
		}
	}
}
