/*
 * Drives the resources variant of the alliance help popup, where the player picks amounts of
 * money, uranium and titanite on three sliders. Refresh reads the alliance's resource request
 * limit from the user, caps each slider at it while keeping the current selection, and shows the
 * first time option's text. While the popup is enabled, every slider change re-evaluates whether
 * Create is allowed, which needs at least one non-zero amount. The chosen amounts are packed into
 * a Resources value for the add-request command.
 */
namespace Assets.Mobile.ViewModel.Base.Popups.AllianceHelp
{
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
	using Assets.Core.Model.Gameplay.Alliances.Help.Data;
	using Assets.Core.Model.Gameplay.Common;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Mobile.ViewModel.Base.Controls;

	public class ResourcesAllianceHelpPopupContext : AllianceHelpPopupBaseContext
	{
		/// <summary>
		/// Sliders for the three requestable resources; their InputSelectorValue values become the
		/// request amounts.
		/// </summary>
		public readonly SliderSimpleContext Money = new SliderSimpleContext();
		public readonly SliderSimpleContext Uranium = new SliderSimpleContext();
		public readonly SliderSimpleContext Titanite = new SliderSimpleContext();
		public readonly StringProperty Time = new StringProperty();
		
		public ResourcesAllianceHelpPopupContext()
		{
		}

		#region Private methods

		/// <summary>
		/// Yields the three sliders in a fixed order so that subscribing, unsubscribing and the
		/// Create check treat them alike.
		/// </summary>
		private IEnumerable<SliderSimpleContext> Resources
		{
			get
			{
				yield return Money;
				yield return Uranium;
				yield return Titanite;
			}
		}

		protected override void Refresh(UserReadGuard user)
		{
			// A null limit is replaced by a default Resources, so the sliders are still updated
			// instead of the method failing.
			Resources resources = user.Alliance.Help.GetResourceRequestLimit() ?? new Resources();

			SetNewSliderState(Money, resources.Money);
			SetNewSliderState(Uranium, resources.Uranium);
			SetNewSliderState(Titanite, resources.Titanite);
			
			Time.Set(GetTimeString());
		}

		protected override void OnEnabled()
		{
			// Handlers added here are removed in OnDisabled; both loops walk the same Resources
			// sequence, so each subscription has a matching removal.
			foreach (var resource in Resources)
				resource.OnChange += OnValueChanged;
		}

		protected override void OnDisabled()
		{
			foreach (var resource in Resources)
				resource.OnChange -= OnValueChanged;
		}

		#endregion

		#region IAllianceHelpPopupContext implementation

		/// <summary>
		/// Setups the new slider state.
		/// </summary>
		/// <param name="sliderContext">Slider context.</param>
		/// <param name="maxQuantity">New maximum value.</param>
		private static void SetNewSliderState(SliderSimpleContext sliderContext, double maxQuantity)
		{
			if (sliderContext == null)
				return;
			
			// Both values are truncated to int, so a limit of 1500.9 gives a maximum of 1500. The
			// current InputSelectorValue is passed back as the selector value rather than being
			// reset.
			sliderContext.Set(
				new SliderSimpleContext.State
				{
					MaxQuantity = (int) maxQuantity,
					SelectorValue = (int) sliderContext.InputSelectorValue
				});
		}

		/// <summary>
		/// Gets the time string.
		/// </summary>
		/// <returns>The time string.</returns>
		private string GetTimeString()
		{
			// Uses only the first entry of the base's TimeItems list; with an empty list the label
			// becomes an empty string.
			var itemContext = TimeItems.List.FirstOrDefault();
			return itemContext != null ? itemContext.Time : string.Empty;
		}

		protected override AllianceHelpRequestTypeId RequestTypeId
		{
			get
			{
				return AllianceHelpRequestTypeId.Resources;
			}
		}

		protected override string TitleKey
		{
			get
			{
				return "popups-allianceHelpPopupBaseContext-title-resources";
			}
		}

		protected override BaseAddRequestAllianceHelpCmd GetAddRequestCommand()
		{
			// Resource requests always send an empty description; the amounts come from the
			// sliders through GetCurrendValue.
			return new AddResourcesRequestAllianceHelpCmd(GetCurrendValue(), DurationIndex, true, string.Empty);
		}

		#endregion
		
		#region Callbacks

		/// <summary>
		/// Raises the value changed event.
		/// </summary>
		private void OnValueChanged()
		{
			// Create is enabled as soon as any slider is above zero. For example, money 0, uranium
			// 0 and titanite 5 gives true, while all zero gives false.
			CanCreateRequest.Set(Resources.Any(x => x.InputSelectorValue > 0));
		}

		/// <summary>
		/// CHecks the alerts.
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="alertText">The output alert text.</param>
		/// <returns>Returns <c>true</c> if alert text is specified, <c>false</c> - otherwise.</returns>
		protected override bool HasAnyAlerts(UserReadGuard user, out string alertText)
		{
			if (!CanCreateNewRequest(user))
			{
				alertText = Localizer.Instance.Localize("clanHelp-requestItem-alertText-limitReached-resources");
				return true;
			}
			
			alertText = string.Empty;
			return false;
		}

		private Core.Model.Gameplay.Common.Resources GetCurrendValue()
		{
			// Only the second, third and fourth constructor arguments carry slider values; the
			// other four slots are passed as 0.
			return new Core.Model.Gameplay.Common.Resources(
				0.0d,
				Money.InputSelectorValue,
				Uranium.InputSelectorValue,
				Titanite.InputSelectorValue,
				0.0d,
				0.0d,
				0.0d
			);
		}

		#endregion
	}
}
