/*
 * Rating list item set from a user together with either rating item parameters or alliance item
 * parameters.
 */
using Assets.Core.Model.Gameplay;

namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    public interface IAllianceListItem
    {
        void Set(UserReadGuard user, RatingItemParameters value);
        void Set(UserReadGuard user, AllianceRatingItemContext.AllianceItemParams value);
    }
}
