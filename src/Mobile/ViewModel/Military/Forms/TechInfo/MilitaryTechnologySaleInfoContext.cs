/*
 * Sale info for military technologies that carries only an instant price. The price is shown
 * through a ResourcesContext built from the price, the missing resources and the additional
 * resources.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TechInfo;
using System;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Forms.TechInfo
{
    public class MilitaryTechnologySaleInfoContext : TechnologySaleInfoContext
    {
        public readonly ResourcesContext InstantPrice = new ResourcesContext();

        public override void SetInstantPrice(UserReadGuard user, Resources instantPrice, Resources missingResources, AdditionalResources additionalResources)
        {
            // Passes an empty string and 0 for the remaining ResourcesContext arguments.
            InstantPrice.Set(user, instantPrice, String.Empty, missingResources, 0, additionalResources);
        }
    }
}
