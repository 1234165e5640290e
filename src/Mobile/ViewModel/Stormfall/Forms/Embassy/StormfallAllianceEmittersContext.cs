/*
 * Fills the Stormfall alliance emitters form. It sets the localized title and loads the static
 * scene object types for ids 53 to 56 into the Pirates collection, four entries in that order.
 */
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;

namespace Assets.Mobile.ViewModel.Stormfall.Forms.Embassy
{
    public class StormfallAllianceEmittersContext : AllianceEmittersContext
    {
        public readonly Collection<RelatedObjItemContext> Pirates = new Collection<RelatedObjItemContext>();

        public StormfallAllianceEmittersContext()
        {}

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-embassy-emitters-title");

            Pirates.Set(new [] { 53, 54, 55, 56 }.Select(i => StaticData.GetObjectType(i)));
        }
    }
}
