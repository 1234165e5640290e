/*
 * Holds one text value in a StringProperty and fills it through Set, so generic settable-context
 * code can populate it.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments.Teaser
{
    public class TeaserDescriptionItemContext : SimpleContext, ISettableContext<string>
    {
        public readonly StringProperty Text = new StringProperty();

        public void Set(string text)
        {
            Text.Set(text);
        }
    }
}
