namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Locations.Notes;
	using Core.Model.Gameplay.Troops;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes.Core;
	using Forms.Embassy;
	using Forms.Embassy.Emblem;

	/// <summary>
	/// Menu of a map location that alliances fight over. A subclass says what the location shows,
	/// whose it is and which buttons the user gets; occupying and spying send troops to it.
	/// </summary>
	public abstract class GlobalMapAllianceSectorMenuContext : GlobalMapMenuContext<LocationNote>
	{
		/// <summary>
		/// Foreigh: attack and spy. Own: the user's alliance holds it. HideAll: no buttons.
		/// </summary>
		public enum ButtonStates
		{
			Foreigh,
			Own,
			HideAll
		}

		public class LocationView
		{
			public long		TowerId;
			public string	Name;
			public string	MapPos;
		}

		public readonly Property<LocationView>	View			= new Property<LocationView>();
		public readonly StringProperty			OwnerName		= new StringProperty();
		public readonly AllianceEmblemContext	AllianceEmblem	= new AllianceEmblemContext();
		public readonly IntProperty				ButtonsState	= new IntProperty();
		public readonly BoolProperty			IsAvailable		= new BoolProperty();

		protected abstract void						OnRefresh(UserReadGuard user);
		protected abstract bool						IsViewChanged();
		protected abstract LocationView				GetView();
		protected abstract EmbassyContext.State		GetStateToOpenEmbassy();
		protected abstract bool						IsNoteAvailable();
		protected abstract ButtonStates				GetButtonsState(UserReadGuard user);

		//--------------------------------------------------------------------------
		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<long>(AppModel.LocationNotes.NoteChanged, id => id == Note.Id);
			Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void	Refresh(UserReadGuard user)
		{
			// A note without the data the subclass needs shows no buttons and keeps the rest.
			IsAvailable.Set(IsNoteAvailable());
			if (!IsAvailable)
			{
				ButtonsState.Set((int) ButtonStates.HideAll);
				return;
			}

			if (IsViewChanged())
				View.Set(GetView());
			ButtonsState.Set((int) GetButtonsState(user));
			OnRefresh(user);
		}

		//--------------------------------------------------------------------------
		public void	OnOccupy()
		{
			// Locations are targeted by their negated id.
			SendTroops(-Note.Id, TroopsOrderId.Occupation);
		}

		public void	OnIntelligence()
		{
			SendTroops(-Note.Id, TroopsOrderId.Intelligence);
		}

		public void	OnReinforcement()
		{
			SendTroops(-Note.Id, TroopsOrderId.Reinforcement);
		}

		/// <summary>
		/// Opens the embassy on the tab the subclass picks for this location.
		/// </summary>
		public void	OnOpenEmbassy()
		{
			if (IsPreparationSucces())
				AppViewModel.Forms.Open(FormType.EmbassyForm, GetStateToOpenEmbassy());
		}
	}
}
