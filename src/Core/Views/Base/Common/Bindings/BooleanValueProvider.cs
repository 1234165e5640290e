namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Keeps the bound bool for other components to read.
    /// </summary>
    public class BooleanValueProvider : BooleanBinding
    {
        public bool Value { get; private set; }

        protected override void ApplyNewValue(bool newValue)
        {
            Value = newValue;
        }
    }
}
