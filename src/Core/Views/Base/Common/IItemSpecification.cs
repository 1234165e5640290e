/*
 * Carries a read-write float LifeTime for an item.
 */
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common
{
    public interface IItemSpecification
    {
        float LifeTime { get; set; }
    }
}
