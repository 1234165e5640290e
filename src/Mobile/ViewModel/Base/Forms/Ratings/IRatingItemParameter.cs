namespace Assets.Mobile.ViewModel.Base.Forms.Ratings
{
    /// <summary>
    /// Data a rating row is set from; the row picks its mode by the runtime type
    /// (RatingItemParameters or AllianceRatingItemContext.AllianceItemParams).
    /// </summary>
    public interface IRatingItemParameter
    {
    }
}
