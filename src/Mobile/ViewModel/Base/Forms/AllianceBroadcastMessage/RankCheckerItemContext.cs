/*
 * Checkbox item for one alliance rank in the broadcast recipient list. Set stores the rank as an
 * int, builds a localization key from the lowercased enum name, and marks the last row of the
 * table; items start selected.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceBroadcastMessage
{
	public class RankCheckerItemContext : SimpleContext, ISettableContext<AllianceMemberRankId>
	{
		public readonly BoolProperty Selected = new BoolProperty(true);
		public readonly StringProperty RankName = new StringProperty();
		public readonly IntProperty Rank = new IntProperty();
		public readonly BoolProperty LastRankInTable = new BoolProperty();

		public bool IsSelected
		{
			get { return Selected.Value; }
		}

		public AllianceMemberRankId RankId
		{
			get { return (AllianceMemberRankId)Rank.Value; }
		}

		public void Set(AllianceMemberRankId id)
		{
			Rank.Set((int)id);
			// The key comes from the lowercased enum name, so Deputy becomes ranks-deputy.
			RankName.Set(Localizer.Instance.Localize(string.Format("ranks-{0}", id.ToString().ToLower())));
			// Rank ids of 80 or more mark the last row of the table.
			LastRankInTable.Set((int)id >= 80);
		}

		public void OnClick()
		{
			// The Deputy row cannot be toggled, so it keeps its starting selected state.
			if (RankId != AllianceMemberRankId.Deputy)
			{
				Selected.Set(!Selected.Value);
			}
		}
	}
}
