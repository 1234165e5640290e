/*
 * Mutation permission: None (0, the default), Allowed or Forbidden.
 */
namespace Assets.Mobile.ViewModel.Base.Controls
{
    public enum TroopMutationType
    {
        None,
        Allowed,
        Forbidden
    }
}
