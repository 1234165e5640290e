/*
 * Read access to the character data kept in the user's game data. The protected setter lets the
 * derived CharacterWrapper create that data. OnCharacterChanged is a queue that commands enqueue
 * into after a change.
 */
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Character.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Character {
    public abstract class CharacterWrapperReadOnly {
        protected UserGameData GameData;
        public UserEvent OnCharacterChanged = new UserEvent("CharacterWrapper.OnChanged");

        public CharacterWrapperReadOnly(User user) {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserCharacterData Character {
            get {
                return GameData.CharacterData;
            }
            set {
                GameData.CharacterData = value;
            }
        }

        public bool HasData {
            get {
                return Character != null;
            }
        }

        /// <summary>
        /// Returns 0 when no character data exists, so callers cannot tell "none" apart from a type
        /// id of 0.
        /// </summary>
        public int CharacterTypeId {
            get {
                return !HasData ? 0 : Character.TypeId;
            }
        }
    }
}
