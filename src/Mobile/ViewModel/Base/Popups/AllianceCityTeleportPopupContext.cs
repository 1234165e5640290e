/*
 * Popup that shows where the alliance city stands now next to a chosen new map position, and
 * starts the city teleport. Refresh closes the popup when the user's alliance has no city.
 * Otherwise it fills the avatar index from static data by city level, the current position from
 * the city and the target position from the popup state. OnMove hands UseTeleport to
 * AllianceCityHelper as the action to run, and closes the popup itself when the helper returns
 * false.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Core.Model.Gameplay.Alliances.Cities.Commands;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Managers;
using Assets.Mobile.ViewModel.Military.Popups;

namespace Assets.Mobile.ViewModel.Base.Popups
{
	public class AllianceCityTeleportPopupContext : PopupContextRefreshable<MapPos>
	{
		public readonly MapPosProperty NewMapPos = new MapPosProperty();
		public readonly MapPosProperty CurrentMapPos = new MapPosProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();

		protected override void Refresh(UserReadGuard user)
		{
			var hasAllianceCity = user.Alliance.City.HasAllianceCity;
			if (!hasAllianceCity)
			{
				ClosePopup();
			}
			else
			{
				AvatarIndex.Set(StaticData.Current.AllianceCityData.GetCityStateByLevel(user.Alliance.City.Level));
				CurrentMapPos.Set(user.Alliance.City.MapPos);
				// The target position is the MapPos the popup was opened with, not anything read
				// from the user model.
				NewMapPos.Set(CurrentState);
			}
		}

		public void OnMove()
		{
			var result = AllianceCityHelper.UseCityTeleport<MilitaryTeleportationUnavailablePopupContext.State>(UseTeleport);
			if (!result)
				ClosePopup();
		}

		public override void ClosePopup()
		{
			Close(true);
		}

		private void UseTeleport()
		{
			// The popup closes before the command is sent. On success the only feedback is the
			// alert popup opened in IfOk.
			ClosePopup();
			new TeleportCityCmd(NewMapPos.GetPos())
				.IfOk(cmd =>
				{
					AppViewModel.Popups.Open(PopupType.AllianceCityTeleportationAlertPopup, null);
				})
				.Execute();
			// This runs right after Execute is called, without waiting for the command's result.
			AppViewModel<MainSceneManager>.Impl.HideAllianceCityPlaces();
		}
	}
}
