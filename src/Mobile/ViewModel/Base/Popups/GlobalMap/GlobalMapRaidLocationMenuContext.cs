namespace Assets.Mobile.ViewModel.Base.Popups.GlobalMap
{
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Raids.Data;
	using Forms.Radar;

	/// <summary>
	/// Menu of a raid location on the global map, shown and acted on as the radar lists it: its
	/// strength, distance and rewards, the attack, and the side mission it belongs to.
	/// </summary>
	public class GlobalMapRaidLocationMenuContext : GlobalMapMenuContext<RaidLocation>
	{
		public readonly RaidLocationContext	Location	= new RaidLocationContext();

		//--------------------------------------------------------------------------
		protected override void	Subscribe(UserReadGuard user)
		{
			Subscriber.Enable<RaidLocation>(user.Raids.LocationChanged, location => location.Id == Note.Id);
		}

		protected override void	Refresh(UserReadGuard user)
		{
			Location.Set(user, Note);
		}

		//--------------------------------------------------------------------------
		public void	OnAttack()
		{
			if (IsPreparationSucces())
				Location.Action();
		}

		public void	OnSideMission()
		{
			if (IsPreparationSucces())
				Location.OpenSideMission();
		}
	}
}
