/*
 * A cache of Register and TryGet pairs keyed by name, one pair for properties and one for delegate
 * commands. Each TryGet returns a bool and hands the entry back through an out parameter.
 */
namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    public interface IBindingTargetCache
    {
        void RegisterProperty(string name, Property value);

        void RegisterCommand(string name, System.Delegate value);

        bool TryGetProperty(string name, out Property value);

        bool TryGetCommand(string name, out System.Delegate value);
    }
}
