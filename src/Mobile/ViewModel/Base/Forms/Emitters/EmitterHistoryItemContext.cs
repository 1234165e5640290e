/*
 * Fills one row of the emitter history list through one of four Set overloads: antigen transfer
 * (wrapped in State), resource transfer tagged with a fortification type (StateResources), plain
 * resource transfer, or antigen mutation. Every overload first calls SetParameters, whose flags
 * decide which sections the row shows. It then calls SetDateAndTime to format the timestamp three
 * ways, and Settings to load the acting user's note and rank image. The amount or resource fields
 * are filled last, from the record passed in.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.Emitters
{
	public class EmitterHistoryItemContext : SimpleContext,
		ISettableContext<EmitterHistoryItemContext.State>,
		ISettableContext<EmitterHistoryItemContext.StateResources>,
		ISettableContext<ResourceTransfer>,
		ISettableContext<AntigenMutation>
	{
		public class State
		{
			/// <summary>
			/// Id of the tower whose history is displayed; it is compared with the transfer's
			/// source to tell outgoing from incoming transfers.
			/// </summary>
			public long TowerId;

			public AntigenTransfer AntigenTransfer;
		}

		public class StateResources
		{
			/// <summary>
			/// The tab context passes -1 for transfers made on the tower itself and the
			/// fortification's type id otherwise.
			/// </summary>
			public int FortificationTypeId;

			public ResourceTransfer ResourcesTransfer;
		}

		public readonly StringProperty EmitterName = new StringProperty();
		public readonly StringProperty TransactionDateTime = new StringProperty();
		public readonly StringProperty TransactionDate = new StringProperty();
		public readonly StringProperty TransactionTime = new StringProperty();
		public readonly IntProperty AntigenAmount = new IntProperty();
		public readonly BoolProperty FlipArrow = new BoolProperty();
		public readonly BoolProperty ShowAntigenAmount = new BoolProperty();
		public readonly BoolProperty ShowResources = new BoolProperty();
		public readonly BoolProperty ShowAntigenShippingInfo = new BoolProperty();
		public readonly StringProperty RankImage = new StringProperty();
		/// <summary>
		/// Starts at -1, matching the value used for the tower's own transfers.
		/// </summary>
		public readonly IntProperty FortificationTypeId = new IntProperty(-1);
		public readonly BoolProperty IsAntigenMutation = new BoolProperty();

		public readonly ResourcesContext Resources = new ResourcesContext();
		public readonly UserNoteContext User = new UserNoteContext();

		public EmitterHistoryItemContext()
		{
		}

		public void Set(State state)
		{
			// A state without a transfer leaves the row untouched.
			if (state.AntigenTransfer == null)
			{
				return;
			}

			SetParameters(States.AntigenTransfer);
			SetDateAndTime(state.AntigenTransfer.Date);
			Settings(state.AntigenTransfer.UserId);

			AntigenAmount.Set((int)state.AntigenTransfer.AntigenSent);

			// FlipArrow is true when this tower was the source, i.e. the antigen went out; the
			// name then shows the other side, so an outgoing transfer names the target tower and
			// an incoming one names the source.
			FlipArrow.Set(state.AntigenTransfer.SourceTowerId == state.TowerId);
			long id = !FlipArrow ? state.AntigenTransfer.SourceTowerId : state.AntigenTransfer.TargetTowerId;

			LocationNote note = AppModel.LocationNotes[id];
			// If no note is cached for that tower, a localized "not loaded" text is shown instead
			// of its name.
			EmitterName.Set(note == null ? Localizer.Instance.Localize("forms-emitterInfo-history-isNotLoaded") : note.Name);
		}

		public void Set(StateResources state)
		{
			// Delegates to the plain transfer overload, then adds the fortification type on top.
			Set(state.ResourcesTransfer);
			FortificationTypeId.Set(state.FortificationTypeId);
		}

		public void Set(ResourceTransfer transfer)
		{
			SetParameters(States.ResourceTransfer);
			SetDateAndTime(transfer.Date);
			Settings(transfer.UserId);
			Resources.Set(transfer.Resources);
		}

		public void Set(AntigenMutation antigen)
		{
			SetParameters(States.AntigenMutation);
			SetDateAndTime(antigen.Date);
			Settings(antigen.UserId);
			AntigenAmount.Set((int)antigen.AntigenSpent);
		}

		private void Settings(long idNote)
		{
			var userNote = AppModel.UserNotes[idNote];
			// The rank image key is just the member's alliance rank id rendered as a string.
			RankImage.Set(userNote.AllianceRankId.ToString());
            User.Set(userNote);
		}

		private enum States
		{
			ResourceTransfer,
			AntigenTransfer,
			AntigenMutation
		}

		/// <summary>
		/// Exactly one state applies, and antigen amounts are shown for both transfers and
		/// mutations, but shipping info only for transfers.
		/// </summary>
		private void SetParameters(States state)
		{
			ShowAntigenShippingInfo.Set(state == States.AntigenTransfer);
			ShowAntigenAmount.Set(state == States.AntigenTransfer || state == States.AntigenMutation);
			ShowResources.Set(state == States.ResourceTransfer);
			IsAntigenMutation.Set(state == States.AntigenMutation);
		}

		private void SetDateAndTime(DateTime date)
		{
			TransactionDateTime.Set(Localizer.GetLocalDateTimeString(date));
			TransactionDate.Set(Localizer.GetLocalDateString(date));
			TransactionTime.Set(Localizer.GetLocalTimeString(date));
		}
	}
}
