/*
 * A view-model for one buyable part of a technology's drawing. Set fills the bindable properties
 * from a technology type and looks up the drawing's price per part. OnClick then shows either a
 * purchase confirmation or a message box, and the confirmation's callback, BuyDrawing, either
 * opens a missing-resources popup or runs a black-market purchase command. Set must run before
 * OnClick or BuyDrawing, because both read the fields it fills.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Forms.TechInfo
{
	public class DrawingContext : SimpleContext
	{
		private SceneObjectType _drawingsSot;
		private Resources _price;

		public readonly BoolProperty IsCollected = new BoolProperty();
		public readonly IntProperty PartNumber = new IntProperty();
		public readonly IntProperty BlackCrystalsCount = new IntProperty();
		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();
		public readonly IntProperty TechId = new IntProperty();

		public DrawingContext()
		{
		}

		public DrawingContext Set(SceneObjectType type, bool isCollected, int partNumber)
		{
			// Setting the same type again does nothing, so a new collected flag or part number for
			// that type is not applied. A null type also leaves every property unchanged.
			if (Type.Value == type || type == null)
			{
				return this;
			}
			Type.Set(type);
			TechId.Set(type.Id);
			IsCollected.Set(isCollected);
			PartNumber.Set(partNumber);
			_drawingsSot = StaticData.GetDrawingForTechnology(Type.Value.Id);
			_price = _drawingsSot.DrawingInfo.PricePerPart;
			// A collected part shows zero black crystals. Otherwise the price's black-crystal
			// amount is truncated to an int.
			BlackCrystalsCount.Set(isCollected ? 0 : (int)_price.BlackCrystals);
			return this;
		}

		public void OnClick()
		{
			if (IsCollected)
			{
				return;
			}
			// Part 2 of technology 1076 only opens a message box and is never offered for
			// purchase.
			if (Type.Value.Id == 1076 && PartNumber == 2)
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawings-questDrawing"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
				return;
			}
			// The purchase is offered when the part costs black crystals, whatever the
			// prerequisites, or when no prerequisite technology is missing.
			if (CheckProtoCrystals() || CheckPreviousTechnologies())
			{
				AppViewModel.Popups.Open(PopupType.ResourceSpecifiedPurchaseConfirmationPopup, new ResourceSpecifiedPurchaseConfirmationContext.State
				{
					Text = Localizer.Instance.Localize((_price.GoldMoney > 0.0) ? "popup-techInfo-buyDrawingDescription" : "popup-techInfo-buyDrawingForProtoCrystalsDescription"),
					Resources = _price,
					OnClick = BuyDrawing
				});
			}
			else
			{
				AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-techInfo-drawing-needPrevTechnologies"), DialogResult.Ok, true, null, null, null, false, ButtonColor.Red);
			}
		}

		private bool CheckProtoCrystals()
		{
			return _price.BlackCrystals > 0.0;
		}

		private bool CheckPreviousTechnologies()
		{
			bool result;
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				ICollection<RequiredObject> col = user.Technologies[Type.Value.Id].Buyable.MissingObjects;
				// True when the missing list is null or holds no scene-object requirement whose
				// type is a technology; missing objects that are not technologies do not block the
				// purchase.
				result = (col == null || !col.Any((RequiredObject o) => o.RequiredType == RequiredType.SceneObject && StaticData.GetObjectType(o.TypeId).IsTechnology));
			}
			return result;
		}

		protected void BuyDrawing()
		{
			if (IsCollected)
			{
				return;
			}
			// When the helper returns true, the confirmation popup is closed and nothing is
			// bought.
			if (MiniBankHelper.TryOpenMissingResourcesPopup(_price, (DragonResources)null, 0, MissingResourcesMode.VariaResourcesInfo, null))
			{
				AppViewModel.Popups.Close(PopupType.ResourceSpecifiedPurchaseConfirmationPopup);
			}
			else
			{
				// The command gets PartNumber minus one, so part 2 is passed as 1.
				new BuyBlackMarketOfferCmd(_drawingsSot.Id, PartNumber - 1).Execute();
			}
		}
	}
}
