/*
 * Drives the create-alliance form. It shows the required owner level and gold cost from static
 * data and tracks whether the player's level is high enough. It lets the user pick an emblem
 * background, color and logo, either from the part lists or through the index properties. Every
 * pick updates _emblemData and re-renders Emblem. FillData must supply a provider before the part
 * lists exist. Until then, picking a color does not recolor backgrounds, and picking a background
 * disables all colors. On confirm, the purchase is validated, the name and abbreviation pass
 * profanity checks, and CreateAllianceCmd is sent.
 */
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Common.ProfanityFilter;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Commands;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
	public class CreateAllianceContext : RefreshableContext
	{
		public readonly StringProperty RequiredLevel = new StringProperty();
		public readonly LongProperty Cost = new LongProperty();
		public readonly BoolProperty IsEnoughLevel = new BoolProperty();
		public readonly BoolProperty IsDisabledColors = new BoolProperty();//for restricted backgrounds

		// Name, abbreviation and emblem
		public readonly StringProperty AllianceName = new StringProperty(string.Empty);
		public readonly StringProperty AllianceAbb = new StringProperty(string.Empty);
		public readonly AllianceEmblemContext Emblem = new AllianceEmblemContext();
		/// <summary>
		/// Working emblem selection that is sent with the create command. Initialize resets all
		/// three ids to 1.
		/// </summary>
		private readonly AllianceEmblemData _emblemData = new AllianceEmblemData().Set(0, 0, 0);
		private string _allianceName;
		private IAllianceEmblemDataProvider _provider;
		/// <summary>
		/// Set when the create command starts and cleared only on error, so after a successful
		/// create, later clicks return early.
		/// </summary>
		private bool _createStarting;

		// Indexes
		public readonly IntProperty BackgroundIndex = new IntProperty(1);
		public readonly IntProperty ColorIndex = new IntProperty(1);
		public readonly IntProperty LogoIndex = new IntProperty(1);

		public readonly ContextList<AllianceEmblemPartContext> Colors = new ContextList<AllianceEmblemPartContext>();
		public readonly ContextList<AllianceEmblemPartContext> Backgrounds = new ContextList<AllianceEmblemPartContext>();
		public readonly ContextList<AllianceEmblemPartContext> Logos = new ContextList<AllianceEmblemPartContext>();

		protected override void Initialize(UserReadGuard user)
		{
			// Throws only when the app is active and static data is missing.
			if (AppModel.IsActive && StaticData.Current == null)
				throw new InvalidOperationException("Cannot init CreateAlliance tab without StaticData");

			var loc = Localizer.Instance;
			var format = loc.Localize("forms-embassy-createAlliance-level");
			RequiredLevel.Set(string.Format(format, StaticData.Current.AllianceData.MinimumOwnerLevel));
			Cost.Set(StaticData.Current.AllianceData.AllianceCreationGoldMoneyPrice);
			AllianceAbb.Set(string.Empty);
			AllianceName.Set(string.Empty);
			// Resets the form to empty text and emblem parts 1, 1, 1. Initialize also runs after a
			// successful create to clear the form.
			_emblemData.Set(1, 1, 1);
			_allianceName = string.Empty;
			Emblem.Set(_emblemData, _allianceName);
		}

		protected override void OnEnabled()
		{
			base.OnEnabled();

			// These handlers are removed in OnDisabled so repeated enable cycles do not attach
			// them twice.
			BackgroundIndex.OnChange += OnBackgroundIndexChanged;
			ColorIndex.OnChange += OnColorIndexChanged;
			LogoIndex.OnChange += OnLogoIndexChanged;
		}

		protected override void OnDisabled()
		{
			base.OnDisabled();

			BackgroundIndex.OnChange -= OnBackgroundIndexChanged;
			ColorIndex.OnChange -= OnColorIndexChanged;
			LogoIndex.OnChange -= OnLogoIndexChanged;
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Experience.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// With a minimum owner level of 10, a player at level 9 gets false and level 10 gets
			// true.
			IsEnoughLevel.Set(StaticData.Current.AllianceData.MinimumOwnerLevel <= user.Experience.Level);
		}

		public void FillData(IAllianceEmblemDataProvider provider)
		{
			_provider = provider;
			FillCollection(_provider.BackgroundIds, Backgrounds, OnBackgroundSelect);
			// Only colors pass isColorIds, so they are keyed by ColorIndex instead of PartId.
			FillCollection(_provider.ColorIds, Colors, OnColorSelect, true);
			FillCollection(_provider.LogoIds, Logos, OnLogoSelect);
		}

		private void FillCollection(
			int[] ids,
			ContextList<AllianceEmblemPartContext> collection,
			Action<int> callback,
			bool isColorIds = false)
		{
			if (ids == null)
				return;

			// Detaches the callback from the current items before the list is reset, so earlier
			// items stop calling it.
			foreach (var e in collection)
			{
				e.Selected -= callback;
			}

			if (isColorIds)
				collection.Set(ids.Select(colorId =>
				{
					// Compares the color id value, not its position. With 10 color ids and 3 flag
					// ids, ids of 7 and above are flagged.
					var isFlag = _provider.FlagsIds != null && colorId >= ids.Length - _provider.FlagsIds.Length;
					return new AllianceEmblemPartContext.Params()
					{
						PartId = -1,
						IsFlag = isFlag,
						ColorIndex = colorId,
						Callback = callback
					};
				}));
			else
			{
				// Background and logo items are keyed by PartId and preview with color index 1
				// until a color is picked.
				collection.Set(ids.Select(id => new AllianceEmblemPartContext.Params()
				{
					PartId = id,
					ColorIndex = 1,
					Callback = callback
				}));
			}

			// Highlights the first item of a non-empty list.
			if (collection.Count > 0)
				collection.List[0].IsSelected.Set(true);
		}

		// User action, when "Okay" button is pressed
		public void OnCreateAllianceClick()
		{
			if (_createStarting)
				return;

			// Converts the gold cost to a price. ValidatePurchase calls IfEnough as its OK
			// callback.
			var price = Resources.FromGoldMoney(Cost);
			MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params()
			{
				Price = price,
				OnOkCallback = IfEnough
			});
		}

		// Actual method that executes command to create alliance after player is prompted to buy if not enough resources
		private void IfEnough()
		{
			// Check client-side for bad words in alliance name
			if (!ProfanityManager.CheckAllianceName(AllianceName))
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("popups-createAlliance-wrongWords"),
					DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return;
			}

			// Check client-side for bad words in alliance abbreviation
			if (!ProfanityManager.CheckAllianceShortName(AllianceAbb))
			{
				AppViewModel.Dialogs.OpenMessageBox(
					Localizer.Instance.Localize("popups-createAlliance-wrongSymbolsInAbbreviation"),
					DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return;
			}

			var cmd = new CreateAllianceCmd(AllianceName, AllianceAbb, _emblemData.AllianceEmblemString);
			cmd.IfStarting(c => _createStarting = true)
				.IfError(c => _createStarting = false)
				.IfOk(() =>
				{
					// After success, Initialize clears the name, abbreviation and emblem for a
					// fresh form.
					using (var user = AppModel.ReadUserOrUseCurrent())
						Initialize(user);
				})
				.Execute();
		}

		// Selection methods: when user clicks color/background/logo buttons
		public void OnColorSelect(int id)
		{
			_emblemData.ColorId = id;
			Emblem.Set(_emblemData, _allianceName);
			foreach (var e in Colors)
			{
				e.IsSelected.Set(e.ColorIndex.Value == id);
			}

			if (_provider == null)
			{
				return;
			}

			// Backgrounds with a color mask are recolored with the chosen color so their previews
			// match it.
			foreach (var bg in Backgrounds)
			{
				if (_provider.IsBackgroundHasMask(bg.PartId))
					bg.ColorIndex.Set(id);
			}
		}

		public void OnBackgroundSelect(int id)
		{
			_emblemData.BackgroundId = id;
			Emblem.Set(_emblemData, _allianceName);
			foreach (var e in Backgrounds)
			{
				e.IsSelected.Set(e.PartId.Value == id);
			}

			// Colors apply only to a masked background. Otherwise every color is disabled and
			// deselected, but ColorId stays in _emblemData, so picking a masked background later
			// reselects it.
			var allow = _provider != null && _provider.IsBackgroundHasMask(id);
			IsDisabledColors.Set(!allow);
			foreach (var c in Colors)
			{
				c.IsDisabled.Set(!allow);
				c.IsSelected.Set(allow && c.ColorIndex.Value == _emblemData.ColorId);
			}
		}

		public void OnLogoSelect(int id)
		{
			_emblemData.LogoId = id;
			Emblem.Set(_emblemData, _allianceName);
			foreach (var e in Logos)
			{
				e.IsSelected.Set(e.PartId.Value == id);
			}
		}

		/// <summary>
		/// The three index handlers forward property changes to the same select methods that the
		/// part list callbacks use.
		/// </summary>
		private void OnLogoIndexChanged()
		{
			OnLogoSelect(LogoIndex.Value);
		}

		private void OnColorIndexChanged()
		{
			OnColorSelect(ColorIndex.Value);
		}

		private void OnBackgroundIndexChanged()
		{
			OnBackgroundSelect(BackgroundIndex.Value);
		}
	}
}
