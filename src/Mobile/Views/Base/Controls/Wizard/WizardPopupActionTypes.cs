namespace Assets.Mobile.Views.Base.Controls.Wizard
{
    /// <summary>
    /// What a wizard popup element does when it is used; stored as an int.
    /// </summary>
    public enum WizardPopupActionTypes
    {
        Next,
        Skip,
        SkipImmediately,
        Close,
        OpenForm,
        OpenFormPrevious,
        CloseForm,
        OpenPopup,
        ClosePopup,
        CloseAllPopups
    }
}
