/*
 * Changes the user's character and pays for it: static character price plus black-market item 902.
 * The avatar may be switched so that it suits the new character. The two concrete commands differ
 * only in request shape. "SetRaceAndGender" sends a bare int, while "SetRaceAndGenderEx" also
 * sends a flag for whether a deleted avatar may be replaced. The base class then works in order:
 * Validate caches the character info, PreEdit saves the old values and applies the change locally,
 * and Undo restores from the saved values.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Network.GameServer;

namespace Assets.Core.Model.Gameplay.Character.Commands {
    public class SetRaceAndGenderCmd : BaseSetRaceAndGenderCmd<int> {
        public SetRaceAndGenderCmd(int characterId) {
            Init("SetRaceAndGender", characterId);
        }

        protected override int GetCharacterId() {
            return Request.Value;
        }

        /// <summary>
        /// The plain command never replaces an avatar whose index is missing from static data.
        /// </summary>
        protected override bool ChangeAvatarIfDeleted() {
            return false;
        }
    }

    public class SetRaceAndGenderExCmd : BaseSetRaceAndGenderCmd<SetRaceAndGenderExCmd.Input> {
        public class Input {
            [Json.JsonAttribute("c")]
            public int CharacterId;

            [Json.JsonAttribute("a")]
            public bool ChangeAvatarIfDeleted;
        }

        public SetRaceAndGenderExCmd(int characterId, bool changeAvatarIfDeleted) {
            Init("SetRaceAndGenderEx", new Input { CharacterId = characterId, ChangeAvatarIfDeleted = changeAvatarIfDeleted, });
        }

        protected override int GetCharacterId() {
            return Request.Value.CharacterId;
        }

        protected override bool ChangeAvatarIfDeleted() {
            return Request.Value.ChangeAvatarIfDeleted;
        }
    }

    /// <summary>
    /// Fields are filled during Validate and PreEdit and read back by Undo, so one instance serves
    /// one execution.
    /// </summary>
    public abstract class BaseSetRaceAndGenderCmd<TInput> : UserEditCmd<TInput, Void> {
        private int _prevCharacterId;
        private string _prevAvatar;
        private CharacterInfo _characterInfo;
        private UserBmiData _removedItem;

        protected abstract int GetCharacterId();
        protected abstract bool ChangeAvatarIfDeleted();

        /// <summary>
        /// Rejects missing static data, an unknown character id, an unaffordable price, or a user
        /// lacking item 902. All of these are checked before anything is changed.
        /// </summary>
        protected override void Validate(UserReadGuard user, TInput input) {
            if(StaticData.Current.CharacterData == null) {
                throw new ClientLogicException("Static character data is null");
            }

            _characterInfo = StaticData.Current.CharacterData.Get(GetCharacterId());
            if(_characterInfo == null) {
                throw new ClientLogicException("Character with given type id does not exist!");
            }

            // A null Price means the character costs no resources; only item 902 is consumed.
            if(_characterInfo.Price != null && !user.Resources.IsEnough(_characterInfo.Price)) {
                throw new ClientLogicException(ErrorCode.Generic_NotEnoughResources, "Not enough resources");
            }

            if(!user.BlackMarket.HasItems(902)) {
                throw new ClientLogicException(ErrorCode.Sector_NoItemToSelectCharacter, "User doesn't have item to change character");
            }
        }

        protected override void PreEdit(UserEditGuard user, TInput input) {
            var characterId = GetCharacterId();
            // Captured before any change so Undo can put them back.
            _prevCharacterId = user.Character.CharacterTypeId;
            _prevAvatar = user.Sector.Avatar;
            if(_characterInfo.Price != null) {
                user.Resources.Substract(_characterInfo.Price);
            }
            // The removed item is kept so Undo can hand the same data back through AddItem.
            _removedItem = user.BlackMarket.RemoveActiveItem(902);
            user.Character.SetCharacterId(characterId);
            // Called after SetCharacterId and given the new id, so the chosen avatar suits the new
            // character. A null result leaves the current avatar in place.
            var newAvatar = TryGetNewAvatar(user, characterId, ChangeAvatarIfDeleted());
            if(newAvatar != null) {
                user.Sector.Avatar = newAvatar;
            }
            AppModel.UserNotes.Update(user.Id, characterId, user.Sector.Avatar);
            user.Character.OnCharacterChanged.Enqueue();
        }

        /// <summary>
        /// Runs the CharacterChanged notification, which PreEdit does not do.
        /// </summary>
        protected override void Edit(UserEditGuard user, TInput input, Void output) {
            user.Notifications.CharacterChanged();
        }

        protected override void EditOnFullUserRefresh(UserEditGuard user, TInput input, Void output) {
            AppModel.UserNotes.Update(user.Id, GetCharacterId(), user.Sector.Avatar);
        }

        /// <summary>
        /// Reverses PreEdit in order: refund the price, return the item, then restore the character
        /// id and avatar.
        /// </summary>
        protected override bool Undo(UserEditGuard user, TInput input) {
            if(_characterInfo.Price != null) {
                user.Resources.Add(_characterInfo.Price);
            }
            user.BlackMarket.AddItem(_removedItem);
            user.Character.SetCharacterId(_prevCharacterId);
            user.Sector.Avatar = _prevAvatar;
            AppModel.UserNotes.Update(user.Id, GetCharacterId(), user.Sector.Avatar);
            user.Character.OnCharacterChanged.Enqueue();
            return false;
        }

        /// <summary>
        /// Returns null to keep the current avatar, or a new avatar index as a string. The avatar
        /// is kept if there is no avatar list, no current avatar, or a non-numeric one. It is also
        /// kept if its index is missing and changeIfDeleted is false, or if its CharacterIds is
        /// null or contains the character. Otherwise the first avatar listing the character is
        /// taken, then the first with null CharacterIds, and failing both it throws. For example,
        /// current "5" allows {1,2} and the new character is 3: the first avatar listing 3, say
        /// index 8, gives "8".
        /// </summary>
        static string TryGetNewAvatar(UserReadGuard user, int characterId, bool changeIfDeleted) {
            int avatarId;
            List<AvatarInfo> avatars = StaticData.Current.AvatarInfosData;
            string currentAvatar = user.Sector.Avatar;
            string newAvatar = null;

            if(avatars != null && currentAvatar != null && int.TryParse(currentAvatar, out avatarId)) {

                var avatarInfo = avatars.Find(x => x.Index == avatarId);

                if(avatarInfo == null && !changeIfDeleted) {
                    return null;
                }

                // && binds tighter than ||, so this reads: avatar deleted, or it has a restriction
                // list that excludes the character.
                if(avatarInfo == null || avatarInfo.CharacterIds != null
                        && !avatarInfo.CharacterIds.Contains(characterId)) {
                    var av = avatars.Find(a => a.CharacterIds != null && a.CharacterIds.Contains(characterId));

                    if(av == null) {
                        av = avatars.Find(a => a.CharacterIds == null);
                    }

                    if(av == null) {
                        throw new ClientLogicException("Avatar not found for this character");
                    }

                    // Invariant culture keeps the index as plain digits, so int.TryParse above can
                    // read it back.
                    newAvatar = av.Index.ToString(CultureInfo.InvariantCulture);
                }
            }
            return newAvatar;
        }
    }
}
