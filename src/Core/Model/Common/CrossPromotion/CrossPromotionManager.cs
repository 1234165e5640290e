/*
 * Holds the current cross-promotion content and announces updates to it. SetInfo overwrites all
 * four public fields and then enqueues InfoRecieved, so listeners read the new values. IsActive
 * reports whether the content is complete.
 */
#region using

using Assets.Core.Model.Common.Events;

#endregion

namespace Assets.Core.Model.Common.CrossPromotion
{
    public class CrossPromotionManager
    {
        public readonly UserEvent InfoRecieved = new UserEvent("CrossPromotionManager.InfoRecieved");
        public string ImageUrl;
        public string RedirectUrl;
        public string Text;
        public string OpenEventLink;

        public bool IsActive
        {
            get
            {
                // True only when all four strings are non-null and non-empty.
                return !string.IsNullOrEmpty(ImageUrl)
                       && !string.IsNullOrEmpty(RedirectUrl)
                       && !string.IsNullOrEmpty(Text)
                       && !string.IsNullOrEmpty(OpenEventLink);
            }
        }

        public void SetInfo(string imageUrl, 
            string redirectUrl, 
            string text,
            string openEventLink)
        {
            ImageUrl = imageUrl;
            RedirectUrl = redirectUrl;
            Text = text;
            OpenEventLink = openEventLink;
            // Raised after every field is assigned, even when some are empty, so handlers should
            // check IsActive.
            InfoRecieved.Enqueue();
        }
    }
}
