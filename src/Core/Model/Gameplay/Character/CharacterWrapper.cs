/*
 * Lets the user's character type be set, creating the character data first if it does not exist
 * yet.
 */
using Assets.Core.Model.Gameplay.Character.Data;
using Assets.Core.Model.Gameplay.Users;

namespace Assets.Core.Model.Gameplay.Character {
    public class CharacterWrapper : CharacterWrapperReadOnly {
        public CharacterWrapper(User user) : base(user) {
        }

        public void SetCharacterId(int id) {
            // Without this step Character could be null and the assignment would throw.
            TryInitialize();
            Character.TypeId = id;
        }

        private void TryInitialize() {
            if(HasData) {
                return;
            }
            Character = new UserCharacterData();
        }
    }
}
