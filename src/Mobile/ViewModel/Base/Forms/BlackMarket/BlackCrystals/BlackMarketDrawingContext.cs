/*
 * Shows one technology's drawing offer and buys its next missing part. Set combines static data,
 * which gives the name, price per part and total part count, with the user's drawing, which gives
 * the collected parts. From these it derives the part number to offer and enables the row only
 * while parts remain. OnBuy checks the price, looks for a required technology, and asks for
 * confirmation when that technology still has missing objects or is at construction level 0.
 * BuyDrawing sends the purchase command and marks the context dirty when it starts, is cancelled
 * or fails.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.BlackCrystals {
    public class BlackMarketDrawingContext : RefreshableContext, ISettableContext2<int> {
        private int _partNumber;

        private int _drawingTypeId;

        public readonly IntProperty TechId = new IntProperty();

        public readonly StringProperty Name = new StringProperty();

        public readonly StringProperty Description = new StringProperty();

        public readonly StringProperty AdditionalDesctiption = new StringProperty();

        public readonly BoolProperty IsEnabled = new BoolProperty();

        public readonly BlackMarketItemPriceContext ItemPrice = new BlackMarketItemPriceContext();

        public void Set(UserReadGuard user, int value) {
            TechId.Set(value);

            // One-based part number for display; it stays 1 when the user has no drawing or no
            // zero part is found.
            _partNumber = 1;

            var totalDrawingsCount = 0;
            var totalPartsCount = 0;

            var drawing = StaticData.GetDrawingForTechnology((int)(ReadProperty<int>)TechId);
            var sceneObjectType = StaticData.GetObjectType((int)(ReadProperty<int>)TechId);

            Name.Set(sceneObjectType != null ? sceneObjectType.Name : string.Empty);

            if (drawing != null) {
                _drawingTypeId = drawing.Id;
                totalPartsCount = drawing.DrawingInfo.PartsCount;
                
                if (drawing.DrawingInfo != null) {
                    ItemPrice.Set(drawing.DrawingInfo.PricePerPart, false);
                }
            }

            var userDrawing = user.Drawings.GetDrawingForTechnology((int)(ReadProperty<int>)TechId);
            if (userDrawing != null && userDrawing.DrawingInfo != null && userDrawing.DrawingInfo.DrawingParts != null) {
                // Finds the first part still at 0: for parts [1, 1, 0, 0] the loop stops at i = 2,
                // giving part 3.
                for (var i = 0; i < userDrawing.DrawingInfo.DrawingParts.Length; i++) {
                    var part = userDrawing.DrawingInfo.DrawingParts[i];
                    if (part != 0) continue;

                    _partNumber += i;
                    break;
                }

                totalDrawingsCount = userDrawing.DrawingInfo.PartsCollected;
            }

            // Enabled while collected differs from total, e.g. 3 of 5 is enabled and 5 of 5 is
            // disabled; with no static and no user drawing both are 0, so the row is disabled.
            IsEnabled.Set(totalDrawingsCount != totalPartsCount);

            Description.SetLocalizedValue("forms-blackMarket-protoCrystals-part", _partNumber);

            // The collected-of-total text is shown only when static data gives a nonzero part
            // count.
            AdditionalDesctiption.Set(totalPartsCount != 0
                                          ? Core.Model.Common.Localization.Localizer.Instance.Localize(
                                              "forms-blackMarket-protoCrystals-partsCollected",
                                              totalDrawingsCount, totalPartsCount)
                                          : string.Empty);
        }

        protected void BuyDrawing() {
            // The predecrement turns the one-based number into a zero-based part index, so part 3
            // is sent as 2; the field keeps the lowered value until Set runs again.
            var cmd = new BuyBlackMarketOfferCmd(_drawingTypeId, --_partNumber);
            // Marking dirty on start and on cancel or error makes the row refresh its state for
            // each of these outcomes.
            cmd.IfCancelledOrError(_ => {
                MarkAsDirty();
            }).IfStarting(_ => {
                MarkAsDirty();
            }).Execute();
        }
        
        public void OnBuy() {
            if (!BlackMarketItemHelper.CheckPrice(ResourceTypeId.BlackCrystals, (int)(ReadProperty<int>)ItemPrice.Price)) {
                return;
            }

            // A fresh SceneObject is used when no required technology is found, and the
            // confirmation check below reads it.
            var requiredObject = new SceneObject();
            using (var user = AppModel.ReadUserOrUseCurrent()) {
                var sceneObject = user.Technologies[(int)(ReadProperty<int>)TechId];
                var requiredObjects = sceneObject.RequiredObjects;
                // When several required objects are technologies, the last one in the list is
                // kept.
                foreach (var @object in requiredObjects) {
                    if (user.Technologies[@object.TypeId] != null && user.Technologies[@object.TypeId].IsTechnology) {
                        requiredObject = user.Technologies[@object.TypeId];
                    }
                }
            }

            if ((requiredObject.Buyable != null && requiredObject.Buyable.MissingObjects != null) || (requiredObject.ConstructionInfo != null && requiredObject.ConstructionInfo.Level == 0)) {
                AppViewModel.Dialogs.OpenMessageBox(Core.Model.Common.Localization.Localizer.Instance.Localize("popup-blackMarket-drawings-areYouSure"), DialogResult.Yes | DialogResult.No,
                                                    false, result => {
                                                      if (result == DialogResult.Yes) {
                                                          BuyDrawing();
                                                      }
                                                  }, null, null, false, ButtonColor.Red);
            } else {
                BuyDrawing();
            }
        }

        public void OnClick() {
            // Opens the technology info form for this row's technology.
            AppViewModel.Forms.Open(FormType.TechInfoForm, new TechInfoContext.State((int)(ReadProperty<int>)TechId, false));
        }
    }
}
