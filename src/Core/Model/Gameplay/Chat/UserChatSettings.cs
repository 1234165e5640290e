/*
 * Per-user switches for which groups of administrative messages appear in alliance rooms and in
 * radio rooms, read by ChatRoom.IsShow, plus the selected regional chat. Every alliance switch
 * defaults to on; of the radio switches only RadioMinesAdded defaults to on, the rest to false.
 */
using System;
using Json;

namespace Assets.Core.Model.Gameplay.Chat {
    public class UserChatSettings : ICloneable {
        [Json("ad")]
        public bool AllianceDiplomaticRelations = true;
        
        [Json("at")]
        public bool AllianceTowerActions = true;
        
        [Json("ac")]
        public bool AllianceAchievements = true;
        
        [Json("ar")]
        public bool AllianceWeeklyRatings = true;
        
        [Json("am")]
        public bool AllianceMinesAdded = true;
        
        [Json("aa")]
        public bool AllianceTowersAdded = true;
        
        [Json("rd")]
        public bool RadioDiplomaticRelations;
                
        [Json("rt")]
        public bool RadioTowerActions;
        
        [Json("rc")]
        public bool RadioAchievements;
        
        [Json("rr")]
        public bool RadioWeeklyRatings;
        
        [Json("rm")]
        public bool RadioMinesAdded = true;
        
        [Json("ra")]
        public bool RadioTowersAdded;

        [Json("sc")]
        public string SelectedRegionalChat;

        /// <summary>
        /// The explicit ICloneable form forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// Member-wise copy, and the one ChatSettingsWrapper.Get returns; a field added to this
        /// class must be added here as well, or Get will hand back its default instead of the
        /// stored value.
        /// </summary>
        public UserChatSettings Clone() {
            return new UserChatSettings {
                AllianceDiplomaticRelations = AllianceDiplomaticRelations,
                AllianceTowerActions = AllianceTowerActions,
                AllianceAchievements = AllianceAchievements,
                AllianceWeeklyRatings = AllianceWeeklyRatings,
                AllianceMinesAdded = AllianceMinesAdded,
                AllianceTowersAdded = AllianceTowersAdded,

                RadioDiplomaticRelations = RadioDiplomaticRelations,
                RadioTowerActions = RadioTowerActions,
                RadioAchievements = RadioAchievements,
                RadioWeeklyRatings = RadioWeeklyRatings,
                RadioMinesAdded = RadioMinesAdded,
                RadioTowersAdded = RadioTowersAdded,

                SelectedRegionalChat = SelectedRegionalChat
            };
        }
    }
}
