/*
 * Like ISettableContext, except that Set also takes a UserReadGuard alongside the value.
 */
using Assets.Core.Model.Gameplay;

namespace Assets.Core.ViewModel.Common.Contextes
{
    public interface ISettableContext2<in T>
    {
        void Set(UserReadGuard user, T value);
    }
}
