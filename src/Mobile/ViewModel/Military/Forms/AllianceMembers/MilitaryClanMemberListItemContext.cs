/*
 * Extends the alliance member list item with the member's rank, shown as a numeric id and a
 * localized name. The common member data goes to the base item through a State object.
 */
namespace Assets.Mobile.ViewModel.Military.Forms.AllianceMembers
{
    using Assets.Core.Model.Gameplay;
    using Assets.Core.Model.Gameplay.Alliances.Data;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Mobile.ViewModel.Base.Forms.AllianceStatistics;
    using Assets.Mobile.ViewModel.Base.Forms.Embassy.Members;

    /// <summary>
    /// Элемент списка участников клана для милитари.
    /// <para>Нужен для того, чтобы добавить звание в список</para>
    /// </summary>
    public class MilitaryClanMemberListItemContext : AllianceMembersListItemContext, ISettableContext2<MilitaryClanMemberListItemContext.State>
    {
        public readonly IntProperty RankId = new IntProperty();
        public readonly StringProperty RankName = new StringProperty();

        public MilitaryClanMemberListItemContext()
        {
        }

        /// <summary>
        /// The base fields are filled only when State carries member data, but the rank is always
        /// set.
        /// </summary>
        public void Set(UserReadGuard user, MilitaryClanMemberListItemContext.State value)
        {
            if (value.Data != null)
            {
                base.Set(user, value.Data);
            }
            RankId.Set((int)value.Rank);
            // The localization key is "ranks-" followed by the lowercased sprite name for the
            // rank. This means the rank's integer value must be a valid index into RankSprites.
            RankName.SetLocalizedValue(string.Format("ranks-{0}", AllianceRankIconHelper.RankSprites[(int)value.Rank].ToLower()));
        }

        public class State
        {
            /// <summary>
            /// Passed unchanged to the base Set. It may be null to update only the rank.
            /// </summary>
            public Base.Forms.Embassy.Members.AllianceMembersListItemContext.Params Data;
            public AllianceMemberRankId Rank;
        }
    }
}
