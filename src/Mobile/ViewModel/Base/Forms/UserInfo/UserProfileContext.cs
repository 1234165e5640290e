using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.UserInfo {
	/// <summary>
	/// The player's own profile: sector, alliance and level as the other players' profile shows
	/// them, and the troops' money upkeep per hour after the consumption bonuses.
	/// </summary>
	public class UserProfileContext : RefreshableContext {
		protected const string PerHour = "forms-userInfo-perHour";

		public readonly AvatarContext AvatarContext = new AvatarContext();
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty ShortName = new StringProperty();
		public readonly StringProperty AllianceName = new StringProperty();
		public readonly IntProperty SectorSkinId = new IntProperty(-1);
		public readonly IntProperty Level = new IntProperty();
		public readonly StringProperty MoneyExps = new StringProperty();
		public readonly StringProperty ConsumptionBonus = new StringProperty();

		protected override void Subscribe(UserReadGuard user) {
			Subscriber.Enable(user.Troops.OnTroopsChanged);
			Subscriber.Enable(user.Experience.OnChanged);
			Subscriber.Enable(AppModel.UserNotes.NoteChanged, id => id == AppModel.UserId);
		}

		protected override void Refresh(UserReadGuard user) {
			Level.Set(user.Experience.Level);
			SetNoteInfo();

			// The level and gem bonuses reduce the upkeep, and an active money consumption boost
			// reduces it further.
			var moneyConsumptionBonus = user.Experience.GetResourcesConsumptionBonus() + user.ConstructionData.ConsumptionBonusPercent;
			var boost = user.ConstructionData.GetActiveConsumptionBonusBoost();
			var moneyConsumptionReduce = boost != null && boost.TypeId == BoostTypeId.ResourcesConsumptionMoney ? boost.BoostPercentage : 0;
			ConsumptionBonus.Set(string.Format("-{0}%", moneyConsumptionBonus + moneyConsumptionReduce));

			SetConsumptionByGroups(user, moneyConsumptionBonus, moneyConsumptionReduce);

			// Example: an upkeep of 200 with 15% of bonuses gives 170.
			var pureConsumption = Math.Abs(user.Troops.GetPureTroopsConsumption(user.Troops.Get()).Money);
			SetTotalConsumption(Math.Round(pureConsumption - pureConsumption * (moneyConsumptionBonus + moneyConsumptionReduce) / 100));
		}

		/// <summary>
		/// A flavour that shows the upkeep of each troops group fills it here.
		/// </summary>
		protected virtual void SetConsumptionByGroups(UserReadGuard user, double moneyConsumptionBonus, double moneyConsumptionReduce) {
		}

		protected virtual void SetTotalConsumption(double moneyExps) {
			MoneyExps.SetLocalizedValue(PerHour, moneyExps);
		}

		/// <summary>
		/// With the own note not loaded yet, the sector and alliance values keep their previous
		/// values.
		/// </summary>
		private void SetNoteInfo() {
			var userNote = AppModel.UserNotes[AppModel.UserId];
			if (userNote == null) {
				return;
			}
			AvatarContext.Set(userNote);
			Name.Set(userNote.SectorName);
			SectorSkinId.Set(GlobalMapSectorsHelper.GetSectorSkin(userNote));
			if (userNote.MapPos != null) {
				MapPos.Set(userNote.MapPos.ToString());
			}
			if (userNote.AllianceId == null) {
				return;
			}
			AllianceNote alliance = AppModel.AllianceNotes[(long)userNote.AllianceId];
			if (alliance == null) {
				return;
			}
			AllianceName.Set(alliance.Name);
			ShortName.Set(alliance.ShortName);
		}

		public void OnGoToOnMap() {
			var userNote = AppModel.UserNotes[AppModel.UserId];
			if (userNote != null) {
				AppViewModel<MainSceneManager>.Impl.OpenMap(userNote);
			}
		}
	}
}
