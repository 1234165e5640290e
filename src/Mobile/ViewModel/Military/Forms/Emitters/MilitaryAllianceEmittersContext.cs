/*
 * Adapts the alliance emitters list for the military form. It sets the title, fills a fixed pirate
 * list from static object types, and makes the rows built from location notes and from live
 * locations both MilitaryEmittersListItemContext.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Embassy;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;
using Assets.Mobile.ViewModel.Base.Forms.Emitters.EmitterUnits;
using Assets.Core.ViewModel.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
    public class MilitaryAllianceEmittersContext : AllianceEmittersContext
    {
        public readonly ContextList<RelatedObjItemContext> Pirates = new ContextList<RelatedObjItemContext>();

        protected override void Initialize(UserReadGuard user)
        {
            TitleText.SetLocalizedValue("forms-embassy-emitters-title");
            // The four object type ids are each resolved through StaticData.GetObjectType when the
            // form initializes.
            Pirates.Set(new[] { 53, 54, 55, 56 }.Select(i => StaticData.GetObjectType(i)));
        }

        protected override void SetLocationNotes(List<LocationNote> locationNotes)
        {
            // Rows built from notes need no user data, so no user is passed here.
            Emitters.GetSetter(locationNotes).Set<MilitaryEmittersListItemContext>();
        }

        protected override void SetLocations(UserReadGuard user, List<Core.Model.Gameplay.Locations.Location> locations)
        {
            // Rows built from live locations receive the user read guard, so they can read
            // location data.
            Emitters.GetSetter(locations).Set<MilitaryEmittersListItemContext>(user);
        }
    }
}
