/*
 * Radar form that, after base setup, retitles itself to the battle menu when a state is passed
 * whose tab is not Target, and reports that state's TabToOpen as its current tab.
 */
using Assets.Core.Model.Gameplay;
using Assets.Mobile.ViewModel.Base.Forms.Radar;

namespace Assets.Mobile.ViewModel.Nords.Forms
{
	public class NordsRadarContext : Base.Forms.Radar.RadarContext
	{
		protected override void Initialize(UserReadGuard user)
		{
			base.Initialize(user);

			if (CurrentState != null)
				if (CurrentState.TabToOpen != RadarOpenTab.Target)
					TitleText.SetLocalizedValue("forms-raradForm-battleMenu");
		}

		protected override int GetCurrentTab(UserReadGuard user)
		{
			return (int) CurrentState.TabToOpen;
		}
	}
}
