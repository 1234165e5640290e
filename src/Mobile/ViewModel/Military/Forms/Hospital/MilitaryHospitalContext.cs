/*
 * Military hospital form that folds every tab other than Hospital into the healing tab and uses
 * MilitaryHospitalTabContext as its tab context. Initialize caches the user level that the civil
 * hospital's level 1 requires. SetHealingAlertText combines that level with the sector's civil
 * hospital building to show the alert on the healing tab.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Localization;
using Assets.Mobile.ViewModel.Base.Forms.HospitalForm;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.Hospital
{
	public class MilitaryHospitalContext : HospitalFormContext
	{
		private int? _healingRequiredLevel;
		public readonly MilitaryHospitalTabContext MilitaryHospital = new MilitaryHospitalTabContext();
		public readonly StringProperty		HealingImmpossibleAlert = new StringProperty();
		public override int HospitalTypeId { get { return 156; } }
		
		public override bool CheckingTypeId(int value)
		{
			// True for any type id except the two hospital types.
			return value != (int)HospitalTypes.MilitaryHospital && value != (int)HospitalTypes.CivilHospital;
		}

		protected override void Initialize(UserReadGuard user)
		{
			base.Initialize(user);
			SceneObjectType sceneObjectType = StaticData.GetObjectType((int)HospitalTypes.CivilHospital);
			if (sceneObjectType == null)
			{
				return;
			}
			// Stays null when the civil hospital type is missing, which disables the level check
			// in SetHealingAlertText.
			_healingRequiredLevel = sceneObjectType.SaleableInfo.GetLevelInfo(1).RequiredUserLevel;
		}

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			// Off the healing tab the alert is cleared rather than recomputed.
			if (TabIndex.Value != (int)Tab.Heailing)
			{
				HealingImmpossibleAlert.Set(string.Empty);
				return;
			}
			SetHealingAlertText(user);
		}

		/// <summary>
		/// Every tab except Hospital maps to Heailing.
		/// </summary>
		protected override Tab GetTabIndex()
		{
			Tab baseTabIndex = base.GetTabIndex();
			switch (baseTabIndex)
			{
				case Tab.Hospital: return Tab.Hospital;
				default: return Tab.Heailing;
			}
		}

		protected override void TabSwitch()
		{
			base.TabSwitch();
			// On Hospital the method returns early, so MilitaryHospital.SetTab is not called for
			// it.
			if (TabIndex.Value == (int)Tab.Hospital)
			{
				return;
			}
			// A fresh read guard is taken because TabSwitch receives no user.
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				SetHealingAlertText(user);
			}
			MilitaryHospital.SetTab(TabIndex.Value);
		}

		protected override void SetHospital()
		{
			MilitaryHospital.Set(true);
			_context = MilitaryHospital;
		}

		private void SetHealingAlertText(UserReadGuard user)
		{
			SceneObject scene = user.Sector.GetBuildingByType((int)HospitalTypes.CivilHospital, 0);
			// The level lock is checked before the building. For example, if level 5 is required
			// and the user is level 3, the lock alert shows even when the hospital is built.
			if (_healingRequiredLevel.HasValue && _healingRequiredLevel.HasValue && user.Experience.Level < _healingRequiredLevel.Value)
			{
				HealingImmpossibleAlert.Set(Localizer.Instance.Localize("forms-hospital-healingTab-lockAlertText"));
			}
			else if (scene == null || !scene.IsBuilt)
			{
				HealingImmpossibleAlert.Set(Localizer.Instance.Localize("forms-hospital-healingTab-buildingNotConstructedAlert"));
			}
			else
			{
				HealingImmpossibleAlert.Set(string.Empty);
			}
		}
	}
}
