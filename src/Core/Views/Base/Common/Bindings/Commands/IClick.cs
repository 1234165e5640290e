/*
 * Exposes a single Click command that takes no arguments.
 */
namespace Assets.Core.Views.Base.Common.Bindings.Commands
{
    public interface IClick
    {
        void Click();
    }
}
