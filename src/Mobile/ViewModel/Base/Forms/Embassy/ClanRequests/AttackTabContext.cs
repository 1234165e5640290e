/*
 * Provides the attack tab of alliance help requests, covering sector, tower and alliance city
 * attacks. Other members' requests are listed before the player's own, then by target kind, then
 * by rank. The tab's popup opens the attack help form preset to sector attacks.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.AllianceCity;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Popups.AllianceHelp;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class AttackTabContext : AllianceHelpRequestTabContext<AttackRequestItemContext>
	{
		public AttackTabContext() : base(
			AllianceHelpRequestTypeId.AttackSector,
			AllianceHelpRequestTypeId.AttackTower,
			AllianceHelpRequestTypeId.AttackAllianceCity)
		{
		}

		protected override IEnumerable<AllianceHelpRequestItemBaseContext.State> GetSortedAllianceHelpRequests(
			UserReadGuard user)
		{
			// OrderBy on a bool puts false first, so requests that are not the player's own come
			// before own ones.
			return GetAllianceHelpRequests(user)
				.OrderBy(x => x.IsOwnRequest)
				.ThenBy(x => GetOrderIndex(x.TypeId))
				.ThenBy(x => x.RankId);
		}

		/// <summary>
		/// Maps city to 0, tower to 1 and sector to 2; any other type also gets 0 and sorts with
		/// cities.
		/// </summary>
		private static int GetOrderIndex(AllianceHelpRequestTypeId typeId)
		{
			switch (typeId)
			{
				case AllianceHelpRequestTypeId.AttackSector:
					return 2;
				case AllianceHelpRequestTypeId.AttackTower:
					return 1;
				case AllianceHelpRequestTypeId.AttackAllianceCity:
					return 0;
				default:
					return 0;
			}
		}

		public override void OpenPopup()
		{
			AppViewModel.Popups.Open(
				PopupType.AttackAllianceHelpPopup,
				new AllianceHelpPopupBaseContext.State(AllianceHelpRequestTypeId.AttackSector));
		}
	}
}
