/*
 * Invokes the bound command, with no arguments, whenever OnDrop is called.
 */
namespace Assets.Core.Views.Base.Common.Bindings.Commands
{
    public class OnDropBinding : Core.CommandBinding
    {
        protected void OnDrop()
        {
            InvokeCommand();
        }
    }
}
