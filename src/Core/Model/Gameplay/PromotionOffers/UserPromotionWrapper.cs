/*
 * Keeps the user's promotion content current. On construction and on each later RefreshPromotions
 * call, it scans the active offers for title, call-to-action and image ids whose text or bundle is
 * not yet in the shared promotion content. It requests only those ids through GetPromoContentCmd,
 * at most once per five-second window. MarkOfferAsRead moves a single offer from New to IsRead.
 */
using System;
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.PromotionOffers.Commands;
using Assets.Core.Model.Gameplay.PromotionOffers.Data;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.PromotionOffers;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.PromotionOffers
{
	public class UserPromotionWrapper : UserPromotionWrapperReadOnly
	{
		/// <summary>
		/// Set only when a request is actually sent, so calls that find nothing missing do not
		/// start the throttle window.
		/// </summary>
		private DateTime _lastRequestTime = DateTime.MinValue;

		private readonly TimeSpan _requestTimeout = TimeSpan.FromSeconds(5);

		public UserPromotionWrapper(User user, UserWrapper userWrapper) : base(user, userWrapper)
		{
			RefreshPromotions();
		}
		
		public void MarkOfferAsRead(long offerId)
		{
			UserPromotionOffer offer = GetOffer(offerId);

			if (offer != null && offer.StateId == PromotionOfferStateId.New)
			{
				offer.StateId = PromotionOfferStateId.IsRead;
			}
		}

		public bool RefreshPromotions()
		{
			DateTime now = AppModel.ServerTime.UtcNow;

			// Throttle check: with a request sent at t, a call at t+3s is skipped, while one at
			// t+5s passes because the sum is no longer greater than now.
			if (_lastRequestTime.Add(_requestTimeout) > now)
			{
				return false;
			}

			List<UserPromotionOffer> offers = GetActivePromotions();

			if (offers.IsNullOrEmpty())
			{
				return false;
			}

			List<int> localizationIds = new List<int>();
			List<int> imageIds = new List<int>();

			foreach (UserPromotionOffer offer in offers)
			{
				if (offer.InterfaceSettings == null)
				{
					continue;
				}
				int? titleId = offer.InterfaceSettings.TitleId;
				int? ctaId = offer.InterfaceSettings.CtaId;
				int? imageId = offer.InterfaceSettings.ImageId;
				PromotionContentManager content = AppModel.Promotions.Content;

				if (titleId.HasValue && content.GetLocalization(titleId.Value) == null)
				{
					localizationIds.Add(titleId.Value);
				}

				if (ctaId.HasValue && content.GetLocalization(ctaId.Value) == null)
				{
					localizationIds.Add(ctaId.Value);
				}

				if (imageId.HasValue && content.GetBundleName(imageId.Value) == null)
				{
					imageIds.Add(imageId.Value);
				}
			}

			if (localizationIds.IsNullOrEmpty() && imageIds.IsNullOrEmpty())
			{
				return false;
			}

			// The user's own locale wins, and the server credentials locale is used only when it
			// is null.
			string localeName = User.GameSettings.LocaleName ?? AppModel.Settings.GameServer.Credentials.Locale;
			var getTextPromoCmd = new GetPromoContentCmd(localeName, localizationIds.ToArray(), imageIds.ToArray());
			_lastRequestTime = now;
			getTextPromoCmd.Execute();

			return true;
		}
	}
}
