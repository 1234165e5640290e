/*
 * An event that applies itself to the user through a UserEditGuard.
 */
namespace Assets.Core.Model.Gameplay.Journal
{
    public interface IJournalEvent
    {
        void Apply(UserEditGuard user);
    }
}
