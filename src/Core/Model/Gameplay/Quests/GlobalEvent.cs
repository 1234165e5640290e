/*
 * Serializable description of a global event and the data attached to it. GlobalEvent carries an
 * id, a state, a revision and a category. It has three filters, on the user, on dates and on the
 * alliance city. It also has two optional payloads: texts and a picture for an upcoming quest
 * event, and a static discount over a list of type ids. All types here are plain fields with short
 * JSON keys and no logic.
 */
using System;
using Assets.Core.Model.Common.Localization;
using Json;

namespace Assets.Core.Model.Gameplay.Quests
{
    using System.Collections.Generic;

    using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
    using Assets.Core.Model.Gameplay.Quests.Data;

    public class GlobalEvent
    {
        [JsonAttribute("i")]
        public long Id;

        [JsonAttribute("s")]
        public GlobalEventStateId StateId;

        [JsonAttribute("r")]
        public long Revision;

        [JsonAttribute("c")]
        public GlobalEventCategoryId CategoryId;

        [JsonAttribute("u")]
        public EventUserFilter UserFilter;

        [JsonAttribute("d")]
        public EventDateFilter DateFilter;

        [JsonAttribute("a")]
        public EventAllianceFilter AllianceFilter;

        [JsonAttribute("q")]
        public GlobalEventQuestData GlobalEventQuestData;

        [JsonAttribute("n")]
        public GlobalEventStaticDiscountData GlobalEventStaticDiscountData;
    }

    /// <summary>
    /// User conditions held as data: an admin-only flag, a minimum level, required objects and a
    /// required deposit total.
    /// </summary>
    public class EventUserFilter
    {
        [JsonAttribute("a")]
        public bool AdminsOnly;

        [JsonAttribute("l")]
        public int RequiredUserLevel;

        [JsonAttribute("o")]
        public List<RequiredObject> RequiredObjects;

        [JsonAttribute("p")]
        public long RequiredDeposits;
    }

    /// <summary>
    /// Every date is nullable, so each bound can be absent; DurationHours is a double and can hold
    /// fractional hours such as 1.5.
    /// </summary>
    public class EventDateFilter
    {
        [JsonAttribute("s")]
        public DateTime? DateFrom;

        [JsonAttribute("f")]
        public DateTime? DateTo;

        [JsonAttribute("c")]
        public DateTime? DateCreated;

        [JsonAttribute("b")]
        public DateTime? DateStarted;

        [JsonAttribute("t")]
        public DateTime? DateShowFrom;

        [JsonAttribute("d")]
        public double DurationHours;
    }

    /// <summary>
    /// Both limits are nullable, so either can be left unset.
    /// </summary>
    public class EventAllianceFilter
    {
        [JsonAttribute("l")]
        public int? MinAllianceCityLevel;

        [JsonAttribute("d")]
        public int? MinAllianceCityDaysExists;
    }

    public class GlobalEventQuestData
    {
        [JsonAttribute("un")]
        public LocalizedText UpcomingEventName;

        [JsonAttribute("ut")]
        public LocalizedText UpcomingEventText;

        [JsonAttribute("up")]
        public string UpcomingEventPictureUrl;
    }

    /// <summary>
    /// Discount payload: the type ids it covers, a discount value, an icon, and separate text and
    /// picture for the active and upcoming phases.
    /// </summary>
    public class GlobalEventStaticDiscountData
    {
        [JsonAttribute("t")]
        public List<int> TypeIds;

        [JsonAttribute("v")]
        public double DiscountValue;

        [JsonAttribute("icm")]
        public string IconUrl;

        [JsonAttribute("anm")]
        public LocalizedText ActiveEventText;

        [JsonAttribute("apm")]
        public string ActiveEventPictureUrl;

        [JsonAttribute("unm")]
        public LocalizedText UpcomingEventText;

        [JsonAttribute("upm")]
        public string UpcomingEventPictureUrl;
    }
}
