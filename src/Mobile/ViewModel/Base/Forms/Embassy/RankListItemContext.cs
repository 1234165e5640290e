/*
 * Backs one rank choice in a rank list. Set fills its display fields and may store a callback that
 * receives the rank when the row is selected.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
    public class RankListItemContext : SimpleContext, ISettableContext<RankListItemContext.Params>
    {
        private Action<AllianceMemberRankId> _action;
        public readonly StringProperty RankIcon = new StringProperty();
        public readonly StringProperty RankText = new StringProperty();
        public readonly BoolProperty IsSelected = new BoolProperty();
        public readonly IntProperty RankIndex = new IntProperty();
        public readonly IntProperty RankId = new IntProperty();

        public AllianceMemberRankId Rank { get; private set; }

        public void Set(Params data)
        {
            Rank = data.Rank;
            var rankName = data.Rank.ToString();
            RankIcon.Set(data.Index);
            RankIndex.Set(data.Index);
            RankId.Set((int) data.Rank);
            // The localization key is the lower-cased enum name; Deputy gives "ranks-deputy".
            RankText.Set(Localizer.Instance.Localize($"ranks-{rankName.ToLower()}"));
            IsSelected.Set(data.IsSelected);

            // A null action keeps the callback from an earlier Set.
            if (data.OnSelectAction != null)
                _action = data.OnSelectAction;
        }

        /// <summary>
        /// Check and Uncheck change only the selection, without calling the callback.
        /// </summary>
        public void Check()
        {
            IsSelected.Set(true);
        }

        public void Uncheck()
        {
            IsSelected.Set(false);
        }

        /// <summary>
        /// Always selects the row and reports its rank.
        /// </summary>
        public void OnSelect()
        {
            IsSelected.Set(true);
            if (_action != null)
                _action(Rank);
        }

        /// <summary>
        /// Reports the rank only when the toggle leaves the row selected.
        /// </summary>
        public void OnInvert()
        {
            IsSelected.Set(!IsSelected);
            if (_action != null && IsSelected)
                _action(Rank);
        }

        public class Params
        {
            public int Index;
            public AllianceMemberRankId Rank;
            public bool IsSelected;
            public Action<AllianceMemberRankId> OnSelectAction;
        }
    }
}
