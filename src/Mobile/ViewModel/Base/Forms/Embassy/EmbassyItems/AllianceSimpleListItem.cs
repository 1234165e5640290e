/*
 * Holds the bindable parts of one compact alliance row: its note context, its emblem context, and
 * text for its place and required level. The fields are readonly, so views always bind to the same
 * instances.
 */
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.Embassy.Emblem;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy.EmbassyItems
{
    public class AllianceSimpleListItem : SimpleContext
    {
        public readonly AllianceNoteContext AllianceNote = new AllianceNoteContext();
        public readonly AllianceEmblemContext EmblemContext = new AllianceEmblemContext();
        public readonly StringProperty Place = new StringProperty();
        public readonly StringProperty RequiredLevel = new StringProperty();

        public void Set()
        {
            
        }
    }
}
