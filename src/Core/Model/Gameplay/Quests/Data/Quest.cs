/*
 * Quest definition read from JSON. It groups display fields (icons, localized name, text, steps,
 * intro and outro text with voice links), prize data and a large block of tournament settings. It
 * also holds deposit and first-deposit offer fields, gift box pictures, global mission bonus text
 * and daily quest kind. The class has no behavior, and CloseQuestsCmd fetches it from the user's
 * quests by id to grant and undo rewards.
 */
#region

using System.Collections.Generic;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Troops;
using Json;

#endregion

namespace Assets.Core.Model.Gameplay.Quests.Data {
  public class Quest {
    /// <summary>
    /// Each field binds to the short key in its attribute, not its name, for example Id to l and
    /// PrototypeId to i.
    /// </summary>
    [JsonAttribute("l")] public int Id;
    [JsonAttribute("i")] public int PrototypeId;
    [JsonAttribute("c")] public QuestCategoryId CategoryId;
    [JsonAttribute("a")] public int Weight;
    /// <summary>
    /// Nullable, so a missing key leaves it null.
    /// </summary>
    [JsonAttribute("hc")] public QuestPlatformId? HideOnClient;
    [JsonAttribute("u")] public string IconUrl;
    [JsonAttribute("p")] public string PictureUrl;
    [JsonAttribute("ium")] public string IconUrlMobile;
    [JsonAttribute("h")] public string NewWindowUrl;
    [JsonAttribute("n")] public LocalizedText Name;
    [JsonAttribute("t")] public LocalizedText Text;
    [JsonAttribute("s")] public LocalizedText[] TextSteps;
    [JsonAttribute("r")] public LocalizedText IntroText;
    [JsonAttribute("v")] public LocalizedText IntroVoiceUrl;
    [JsonAttribute("o")] public LocalizedText OutroText;
    [JsonAttribute("w")] public LocalizedText OutroVoiceUrl;
    [JsonAttribute("g")] public LocalizedText OutroText2;
    [JsonAttribute("e")] public LocalizedText OutroVoiceUrl2;
    /// <summary>
    /// Bonuses is a single fixed prize. SelectableBonuses lists slots, and the bonus ids sent by
    /// the close commands are passed with them to AddReward and RemoveReward.
    /// </summary>
    [JsonAttribute("b")] public UserPrize Bonuses;
    [JsonAttribute("sb")] public List<SelectableBonusSlot> SelectableBonuses;
    /// <summary>
    /// Tournament reward tables: one point-to-coefficient scale, alliance coefficient scales, and
    /// BonusScale lists for user points, user rating, alliance points and alliance rating. A single
    /// BonusScale covers the super league. Each BonusScale can produce a scaled copy through
    /// ScaleBonuses.
    /// </summary>
    [JsonAttribute("bcp")] public Scale<long, double> TournamentPointsToBonusCoeff;
    [JsonAttribute("apc")] public List<AllianceCoeffScale> TournamentAlliancePointsToBonusCoeff;
    [JsonAttribute("ubs")] public List<BonusScale> TournamentUserPointsBonuses;
    [JsonAttribute("lrb")] public List<BonusScale> TournamentUserRatingToBonuses;
    [JsonAttribute("grb")] public List<TournamentUserGroup> TournamentGroupRatingBonuses;
    [JsonAttribute("slb")] public BonusScale TournamentSuperleagueBonuses;
    [JsonAttribute("abs")] public List<BonusScale> TournamentAlliancePointsBonuses;
    [JsonAttribute("arb")] public List<BonusScale> TournamentAllianceRatingBonuses;
    [JsonAttribute("at")] public bool TournamentForAlliances;
    [JsonAttribute("up")] public int UserRequiredPoints;
    [JsonAttribute("rot")] public bool IsRatingOnlyTournament;
    [JsonAttribute("sw")] public List<TournamentStatisticsItem> StatisticsWeights;
    [JsonAttribute("al")] public int[] TournamentAlliancesPerLeague;
    [JsonAttribute("ti")] public int TournamentColorIndex;
    [JsonAttribute("tc")] public TournamentComplexity TournamentComplexity;
    [JsonAttribute("tl")] public TournamentLength TournamentLength;
    /// <summary>
    /// Deposit discounts, bonus percent and item and package worth, with an optional first-deposit
    /// pack type.
    /// </summary>
    [JsonAttribute("d")] public List<QuestDepositDiscount> DepositDiscounts;
    [JsonAttribute("bp")] public double BonusPercents;
    [JsonAttribute("iw")] public double TotalItemsWorth;
    [JsonAttribute("pw")] public double TotalPackageWorth;
    [JsonAttribute("gt")] public FirstDepositPackTypeId? FirstDepositPackTypeId;
    /// <summary>
    /// Three gift box pictures plus the box bonus and progress bar picture links.
    /// </summary>
    [JsonAttribute("pt")] public QuestGiftBoxData TitaniteBoxPicture;
    [JsonAttribute("pu")] public QuestGiftBoxData UraniumBoxPicture;
    [JsonAttribute("pm")] public QuestGiftBoxData MoneyBoxPicture;
    [JsonAttribute("pb")] public string BoxesBonusPicture;
    [JsonAttribute("pp")] public string ProgressBarPicture;

    /// <summary>
    /// Name, description and icon link for a global mission bonus.
    /// </summary>
    [JsonAttribute("gn")] public LocalizedText GlobalMissionBonusName;
    [JsonAttribute("gd")] public LocalizedText GlobalMissionBonusDescription;
    [JsonAttribute("gu")] public string GlobalMissionBonusIconUrl;

    /// <summary>
    /// Daily quest type, kind and rareness are nullable and stay null when their keys are absent.
    /// </summary>
    [JsonAttribute("dt")] public int? DailyQuestTypeId;
    [JsonAttribute("dk")] public DailyQuestKind? DailyQuestKind;
    [JsonAttribute("dr")] public DailyQuestRareness? DailyQuestRareness;
  }
}
