/*
 * Shows a single alliance attack help request. It adds the attack target's avatar and name to the
 * base item fields and, for someone else's request, opens the troops sending form aimed at that
 * target. The target comes from location notes for towers and alliance cities and from user notes
 * for sectors.
 */
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.ClanRequests
{
	public class AttackRequestItemContext : AllianceHelpRequestItemBaseContext
	{
		public readonly AvatarExtendedContext TargetAvatar =
			new AvatarExtendedContext();

		public readonly StringProperty TargetName =
			new StringProperty();

		private long _entityId;

		public AttackRequestItemContext() { }

		public override void Set(UserReadGuard user, State state)
		{
			// Requests without attack info are skipped completely, including the base fields, so a
			// reused item keeps its old content.
			if (state == null || state.AttackInfo == null)
			{
				return;
			}
			_entityId = state.AttackInfo.EntityId;

			base.Set(user, state);

			// Types other than the three attack types leave the target avatar and name unchanged.
			// A missing note shows an empty name, while null is still passed to the avatar.
			switch (TypeId)
			{
				case AllianceHelpRequestTypeId.AttackTower:
				case AllianceHelpRequestTypeId.AttackAllianceCity:
					var note = AppModel.LocationNotes[_entityId];

					TargetAvatar.Set(note);
					TargetName.Set(note != null ? note.Name : string.Empty);

					break;
				case AllianceHelpRequestTypeId.AttackSector:
					var userNote = AppModel.UserNotes[_entityId];

					TargetAvatar.Set(userNote);
					TargetName.Set(userNote != null ? userNote.SectorName : string.Empty);

					break;
			}
		}

		/// <summary>
		/// Opens troops sending filtered to the current user's own attacking troops, targeting the
		/// request's entity as a user or location, with the occupation order preselected.
		/// </summary>
		protected override void DoAction()
		{
			var context = new TroopsSendingContext.State
			{
				FilterSettings = new TroopsFilterHelper.FilterSettings
				{
					OwnerId = AppModel.UserId,
					TargetId = _entityId,
					MapObjTypeId = MapObjectTypeId.UserOrLocation
				},

				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = TroopsKindId.Attacking,
				},
				OrderId = TroopsOrderId.Occupation,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null,
			};

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, context);
		}
	}
}
