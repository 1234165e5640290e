/*
 * Fills one tournament rating row from its parameters.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Model.Common.Collections;
using Assets.Core.ViewModel.Common.Contextes;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public class TournamentUserRatingItemContext : RatingItemContext
    {
        /// <summary>
        /// Sets the note from the entity id, adds quest bonus awards, shows the shortened points
        /// and marks a cup for places 1 to 3; no weekly prize lookup is made here.
        /// </summary>
        public override void Set(RatingItemParameters value)
        {
                UserNote.Set(value.Item.EntityId);
                SetQuestBonuses(value.QuestBonuses);

                SetCorrectPointsValue(value.Item.Points);

                SetPlaceMode(value.Place);
        }
    }
}
