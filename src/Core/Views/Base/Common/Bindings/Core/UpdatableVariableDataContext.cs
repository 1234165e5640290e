/*
 * Variable context that rescans child bindings and reapplies the context on every SetContext.
 */
namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    public class UpdatableVariableDataContext : VariableDataContext
    {
        protected override bool UpdateBindingsOnContextUpdate { get { return true; } }
    }
}
