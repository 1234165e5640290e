namespace Assets.Mobile.Views.UnityUI.Controls.Bindings
{
    /// <summary>
    /// Binding Mode when binding values
    /// </summary>
    public enum Modes
    {
        /// <summary>
        /// Places the element at the bound position.
        /// </summary>
        SetPosition,
        /// <summary>
        /// Shifts the element by the bound offset.
        /// </summary>
        AddOffset
    }
}
