/*
 * Defines the shared view-model for one trophy entry in a tournament reward list. Derived classes
 * fill the bindable properties from a Params value through Set and attach listeners through the
 * Add...Handler methods. A click raises OnHighlight, marks the item selected, then reports BonusId
 * through OnSelectBonus. UnSelect reverses the selection state.
 */
using System;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls.TrophyItems;
using static Assets.Mobile.ViewModel.Base.Helpers.TournamentReward;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
    public abstract class TournamentTrophyItemContextBase : SimpleContext, ISettableContext2<TournamentTrophyItemContextBase.Params>
    {
        /// <summary>
        /// Bonus step limit available to derived classes.
        /// </summary>
        protected const int MaxBonusStepsAmount = 3;

        /// <summary>
        /// Input bundle handed to Set together with the user guard.
        /// </summary>
        public struct Params
        {
            public Item TournamentRewardItem;
            public long CollectedPoints;
            public bool IsOptionalTrophy;
            public bool IsEarnedTrophy;
            public double BonusScaleCoef;
            public bool IsSelected;
            public bool IsFirstInOptionalGroup;
        }

        /// <summary>
        /// Raised by OnClick with the current BonusId, after IsSelected has already been set to
        /// true.
        /// </summary>
        public event Action<int> OnSelectBonus;

        public event Action OnHighlight;

        public abstract void Set(Core.Model.Gameplay.UserReadGuard user, Params value);

        public abstract TournamentTrophyItemContextBase AddOnSelectBonusHandler(Action<int> handler);

        public abstract TournamentTrophyItemContextBase AddOnHighlightHandler(Action handler);

        public readonly VariableContext<TrophyItemRegularContext> Trophy =
            new VariableContext<TrophyItemRegularContext>(null);

        public readonly BoolProperty GroupFrameVisibility = new BoolProperty();

        public readonly BoolProperty IsSelected = new BoolProperty();

        public readonly BoolProperty IsFirstInOptionalGroup = new BoolProperty();

        public readonly IntProperty TournamentTrophyTypeId = new IntProperty();

        public readonly IntProperty TroopsGroupKindId = new IntProperty();

        public readonly IntProperty TrophyScaleTypeId = new IntProperty();

        public readonly DoubleProperty BonusCoefficient = new DoubleProperty();

        public readonly StringProperty StepsText = new StringProperty();

        public readonly BoolProperty ShowOrLabel = new BoolProperty();

        /// <summary>
        /// Value reported through OnSelectBonus; only derived classes can assign it, so it stays 0
        /// until one does.
        /// </summary>
        public int BonusId { get; protected set; }

        /// <summary>
        /// Clears the selection; ShowOrLabel is written only when it currently reads true, so an
        /// already false label is left untouched.
        /// </summary>
        public virtual void UnSelect()
        {
            IsSelected.Set(false);
            if (ShowOrLabel)
            {
                ShowOrLabel.Set(false);
            }
        }

        /// <summary>
        /// Order matters: OnHighlight listeners run while IsSelected still holds its previous
        /// value, and OnSelectBonus listeners run after it is true. If a highlight handler calls
        /// UnSelect on this item, the following Set(true) still leaves it selected. The null checks
        /// let a click work with no listeners attached.
        /// </summary>
        public void OnClick()
        {
            if (OnHighlight != null)
            {
                OnHighlight();
            }

            IsSelected.Set(true);

            if (OnSelectBonus != null)
            {
                OnSelectBonus(BonusId);
            }
        }
    }
}
