/*
 * Keeps an attack/defense boost offer popup open only while its offer is active: when IsActive
 * turns false, the handler unsubscribes itself and closes the popup.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
	using Assets.Core.Model.Gameplay;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Mobile.ViewModel.Base.Controls;

	public class AttackDefenseBoostItemOfferPopupContext : PopupContextRefreshable
	{
		#region Fields

		public readonly AttackDefenseBoostItemOfferContext AttackDefenseBoostItem = new AttackDefenseBoostItemOfferContext();

		#endregion
		#region Constructors and Destructors

		public AttackDefenseBoostItemOfferPopupContext()
		{
		}

		#endregion

		protected override void Initialize(UserReadGuard user)
		{
			// The handler removes itself before closing, so later IsActive changes do not call
			// ClosePopup again.
			AttackDefenseBoostItem.IsActive.OnChange += OnActiveStateChanged;
		}

		#region Callbacks

		private void OnActiveStateChanged()
		{
			if (AttackDefenseBoostItem.IsActive)
				return;

			AttackDefenseBoostItem.IsActive.OnChange -= OnActiveStateChanged;
			ClosePopup();
		}

		#endregion
	}
}
