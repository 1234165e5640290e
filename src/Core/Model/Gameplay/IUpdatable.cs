/*
 * Update takes a UserEditGuard and another T; CalcHash returns an int hash.
 */
namespace Assets.Core.Model.Gameplay
{
    public interface IUpdatable<T>
    {
        void Update(UserEditGuard user, T other);
        int CalcHash();
    }
}
