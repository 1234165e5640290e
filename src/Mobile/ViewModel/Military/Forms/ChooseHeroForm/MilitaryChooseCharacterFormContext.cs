using Assets.Core.Model.Gameplay.Character.Commands;
using Assets.Mobile.ViewModel.Base.Forms.ChooseHeroForm;

namespace Assets.Mobile.ViewModel.Military.Forms.ChooseHeroForm
{
    /// <summary>
    /// Hero choice of the Military flavour: a hero whose current avatar was removed from the game
    /// still switches, and the server gives it an avatar that fits the new hero.
    /// </summary>
    public class MilitaryChooseCharacterFormContext : ChooseCharacterFormContext
    {
        protected override void SetIfAvatarDeleted()
        {
            new SetRaceAndGenderExCmd(_selectedCharacter, true).Execute();
        }
    }
}
