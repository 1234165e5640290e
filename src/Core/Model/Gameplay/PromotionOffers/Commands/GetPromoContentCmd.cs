/*
 * Request to the promotion server for localized texts and images by id. The constructor builds the
 * request from settings and the given ids. On success the result is merged into the shared
 * promotion content, and listeners are then notified.
 */
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using Assets.Core.Model.Network;
using Assets.Core.Model.Network.PromoServer;
using Json;

namespace Assets.Core.Model.Gameplay.PromotionOffers.Commands
{
    public class GetPromoContentCmd : PromoCmd<GetPromoContentCmd.Output>
    {
        public GetPromoContentCmd(string locale, int[] localizationIds, int[] imageIds)
        {
            var url = AppModel.Settings.Features.PromotionOffers.ContentUrl;
            var gameId = AppModel.Settings.GameServer.GameId;
            // The id arrays are sent as JSON strings, alongside the content URL, game id and
            // locale passed to the base initialisation.
            var jsonLocalizationIds = localizationIds.ToJsonStr();
            var jsonImageIds = imageIds.ToJsonStr();
            base.Init(url, gameId, locale, jsonLocalizationIds, jsonImageIds);
        }

        protected override void OnOk(Output result)
        {
            // Content is merged before the event is enqueued, so listeners reading it after the
            // event see the new values.
            AppModel.Promotions.Content.Update(result.Localizations, result.Images);

            // A read guard on the user is taken only to reach the promotions event, and it is
            // disposed after enqueueing.
            using (var user = AppModel.ReadUser())
            {
                user.Promotions.OnChanged.Enqueue();
            }
        }

        public class Output
        {
            [JsonAttribute("l")]
            public LocalizationDto[] Localizations;

            [JsonAttribute("i")]
            public ImageDto[] Images;
        }
    }
}
