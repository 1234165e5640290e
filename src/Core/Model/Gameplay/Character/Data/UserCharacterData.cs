/*
 * Holds the user's character type id and copies it on update.
 */
using Assets.Core.Model.Gameplay.Users;
using Json;

namespace Assets.Core.Model.Gameplay.Character.Data {
    public class UserCharacterData : IUpdatable<UserCharacterData> {
        [JsonAttribute("r")]
        public int TypeId;

        public void Update(UserEditGuard user, UserCharacterData other) {
            TypeId = other.TypeId;
        }

        public int CalcHash() {
            // For example, TypeId 3 hashes to 1191.
            return TypeId*397;
        }
    }
}
