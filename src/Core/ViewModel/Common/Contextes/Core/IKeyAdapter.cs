/*
 * Exposes a MapId key for the object that implements it.
 */
using Assets.Core.Model.Gameplay.Misc;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IKeyAdapter
    {
        MapId Key { get; }
    }
}
