/*
 * Star rating control in which Init builds star contexts numbered from 1 and keeps their selection
 * in step with the Rating property. A star click calls RateChanged(int), which lights the stars
 * and sets Rating. A Rating change then calls RateChanged(), which lights the stars again and
 * updates IsCorrectRating. When changes are not allowed, the stars get an action that does
 * nothing.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    using System;
    using System.Collections.Generic;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;

    public class StarsHolderContext : SimpleContext
    {
        /// <summary>
        /// Given to the stars when changes are not allowed, so clicks on them have no effect.
        /// </summary>
        private readonly Action<int> _emptyAction = x => { };

        public readonly ContextList<RateStarContext> RateStars = new ContextList<RateStarContext>();
        public readonly IntProperty Rating = new IntProperty();

        public BoolProperty IsCorrectRating = new BoolProperty();

        private bool _allowChanges;
        private int _rateStarsQuantity;

        public StarsHolderContext()
        {            
        }

        /// <summary>
        /// Defaults to five stars; it must run before the rating is used, because the star count
        /// and the Rating subscription are set here.
        /// </summary>
        public void Init(int starCount = 5, bool allowChanges = true)
        {
            _allowChanges = allowChanges;

            _rateStarsQuantity = starCount;
            RateStars.Set(GetRateStars());

            Rating.OnChange += RateChanged;

        }

        /// <summary>
        /// Star indices run from 1 to the star count, so five stars get 1..5, and each star gets
        /// the same click action.
        /// </summary>
        IEnumerable<RateStarContext.Parameters> GetRateStars()
        {
            var onSelectionChanged = !_allowChanges ? _emptyAction : RateChanged;

            for (var i = 0; i < _rateStarsQuantity; i++)
            {
                yield return new RateStarContext.Parameters { Index = i + 1, OnSelectionChanged = onSelectionChanged };
            }
        }

        private void RateChanged()
        {
            SelectStars(Rating.Value);

            UpdateRatingState();
        }

        /// <summary>
        /// A click on the star that already holds the rating is ignored; otherwise the stars up to
        /// it are lit and the rating is stored.
        /// </summary>
        private void RateChanged(int index)
        {
            if (Rating.Value == index) return;

            SelectStars(index);
            Rating.Set(index);
        }

        private void UpdateRatingState()
        {
            // Valid only within 1..star count, so 0 or a value above the count gives false.
            IsCorrectRating.Set(Rating.Value > 0 && Rating.Value <= _rateStarsQuantity);
        }

        private void SelectStars(int value)
        {
            // Star i+1 is lit when it is at most the value: a rating of 3 out of 5 lights stars 1
            // to 3 and clears stars 4 and 5.
            for (var i = 0; i < _rateStarsQuantity; i++)
            {
                RateStars.List[i].OnSelect(i + 1 <= value);
            }
        }
    }
}
