namespace Assets.Core.Views.UnityUI.Bindings.UI
{
    /// <summary>
    /// On click, invokes the bound command with the fixed Argument set in the inspector.
    /// </summary>
    public class UUIOnClickBindingWithIntArgument : UUIOnClickBinding
    {
        public int Argument;

        protected override void OnClick()
        {
            InvokeCommandWithArgs(Argument);
        }
    }
}
