/*
 * Hosts the hero-avatar selection form in a popup; closing reports false, and selecting a hero
 * reports true and then opens the character choice form.
 */
namespace Assets.Mobile.ViewModel.Base.Popups
{
  using Assets.Core.Model.Gameplay;
  using Assets.Core.ViewModel;
  using Assets.Core.ViewModel.Common.Contextes;
  using Assets.Mobile.ViewModel.Base.Forms.SelectAvatar;

  public class SelectAvatarPopupContext : PopupContextRefreshable
  {
    public readonly SelectAvatarForHeroContext Context = new SelectAvatarForHeroContext();

    public void OnClose()
    {
      this.Close(false);
    }

    public void OnSelectHero()
    {
      this.Close(true);
      AppViewModel.Forms.Open(FormType.ChooseCharacterForm);
    }
  }
}
