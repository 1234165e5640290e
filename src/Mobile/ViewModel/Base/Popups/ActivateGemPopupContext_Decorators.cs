namespace Assets.Mobile.ViewModel.Base.Popups
{
}
