/*
 * Supplies the data behind the mail screen: filter labels for the military, scientific and social
 * report tabs, time-sorted report lists, a few existence checks on the user's messages, the
 * ordered dialog list, and display text for single messages. The keys of each filter table equal
 * the integer values of the matching ReportsTypes enum, so a key read from a table maps directly
 * to the member that GetMilitaryReports, GetScientificMessagesList or GetSocialReports switch on.
 * Each report getter reads one or more adviser categories from user.Messages.Repository, orders
 * them newest first by Body.Time, and wraps each message in a Parameters object that carries the
 * caller's dayFormat. GetMessageText sends a message to a specialised private formatter chosen by
 * its tournament info or type id, and otherwise falls back to the ban reason or the raw text. All
 * state is static: the two filter dictionaries are built on first access and reused after that.
 */
namespace Assets.Mobile.ViewModel.Base.Helpers {
    public static class MailHelper {
        /// <summary>
        /// Choices for the military tab. The values run 0 to 9 and match the keys of
        /// MilitaryFilters. GetMilitaryReports handles All, and any value it does not name, in its
        /// default branch, which returns every military report.
        /// </summary>
        public enum MilitaryReportsTypes {
            All,
            Robbery,
            Intelligence,
            Reinforcement,
            InSector,
            InLocation,
            InRaidLocation,
            InEmmiter,
            DynamicMines,
            AllianceCity
        }


        /// <summary>
        /// Choices for the scientific tab. The values run 0 to 6 and match the keys of
        /// ScientificFilters. GetScientificMessagesList handles All in its default branch.
        /// </summary>
        public enum ScientificReportsTypes {
            All,
            Drawings,
            Technologies,
            RaidLocations,
            Teleports,
            DynamicMines,
            AllianceCity
        }


        /// <summary>
        /// Choices for the social tab. The values 0 to 2 match the indices of SocialFilters, and
        /// GetSocialReports uses them to pick which adviser categories to read.
        /// </summary>
        public enum SocialReportsTypes {
            All,
            Carvans,
            Alliance
        }


        /// <summary>
        /// Cache behind MilitaryFilters. It stays null until the first read of that property and
        /// then holds the same dictionary for the rest of the process.
        /// </summary>
        private static global::System.Collections.Generic.SortedDictionary<int, string> _militaryFilters;
        private static global::System.Collections.Generic.SortedDictionary<int, string> _scientificFilters;
        /// <summary>
        /// Index i holds the label for the SocialReportsTypes member with value i. No feature flag
        /// affects this table, so it always has three entries. readonly only stops the field from
        /// being reassigned; its elements can still be overwritten.
        /// </summary>
        public static readonly string[] SocialFilters = new string[]{
                "forms-mailForm-militaryFilter-all",
                "forms-mailForm-socialFilter-caravan",
                "forms-mailForm-socialFilter-alliance"
            };


        /// <summary>
        /// The ?? builds the table on the first read and stores it, and every later read returns
        /// that same instance. The feature flags are therefore sampled only once. A flag that
        /// changes after the first read is not reflected, and a caller that modifies the returned
        /// dictionary changes it for every other caller.
        /// </summary>
        public static global::System.Collections.Generic.SortedDictionary<int, string> MilitaryFilters {
            get {
                return (MailHelper._militaryFilters ?? (MailHelper._militaryFilters = MailHelper.GetMilitaryFilters()));
            }
        }


        /// <summary>
        /// Same lazy build-once cache as MilitaryFilters, backed by GetScientificFilters. Feature
        /// flags are read only on the first access.
        /// </summary>
        public static global::System.Collections.Generic.SortedDictionary<int, string> ScientificFilters {
            get {
                return (MailHelper._scientificFilters ?? (MailHelper._scientificFilters = MailHelper.GetScientificFilters()));
            }
        }


        /// <summary>
        /// Builds the military label table. Keys 0 to 4, 6 and 7 are always present, and keys 5, 8
        /// and 9 are added only when their feature is enabled. A SortedDictionary enumerates in
        /// ascending key order whatever the insertion order. For example, with only resource mines
        /// enabled, enumeration yields keys 0,1,2,3,4,5,6,7, with key 5 falling between inSector
        /// and inRaidLocation.
        /// </summary>
        private static global::System.Collections.Generic.SortedDictionary<int, string> GetMilitaryFilters() {
            global::System.Collections.Generic.SortedDictionary<int, string> retVal;
            global::System.Collections.Generic.SortedDictionary<int, string> creatingVal;
            creatingVal = new global::System.Collections.Generic.SortedDictionary<int, string>
            {
                {
                    0,
                    "forms-mailForm-militaryFilter-all"
                },
                {
                    1,
                    "forms-mailForm-militaryFilter-robbery"
                },
                {
                    2,
                    "forms-mailForm-militaryFilter-intelligence"
                },
                {
                    3,
                    "forms-mailForm-militaryFilter-reinforcement"
                },
                {
                    4,
                    "forms-mailForm-militaryFilter-inSector"
                },
                {
                    6,
                    "forms-mailForm-militaryFilter-inRaidLocation"
                },
                {
                    7,
                    "forms-mailForm-militaryFilter-inEmmiter"
                }
            };
            // Both variables refer to the same dictionary, so the Add calls below extend the
            // initializer's entries in place.
            retVal = creatingVal;
            // Key 5 is the InLocation entry. None of 5, 8 and 9 appears in the initializer, so
            // none of these Add calls can hit a duplicate key, and each runs at most once per
            // build.
            if (global::Assets.Core.Model.AppModel.Settings.Features.ResourceMinesEnabled) {
                retVal.Add(5, "forms-mailForm-militaryFilter-inLocation");
            }
            // Key 8 matches MilitaryReportsTypes.DynamicMines. It is shown only when the dynamic
            // mines feature is on.
            if (global::Assets.Core.Model.AppModel.Settings.Features.DynamicMines.Enabled) {
                retVal.Add(8, "forms-mailForm-scientificFilter-dynamicMine");
            }
            // Key 9 matches MilitaryReportsTypes.AllianceCity. It is shown only when alliance
            // cities are enabled.
            if (global::Assets.Core.Model.AppModel.Settings.Features.AllianceCitiesEnabled) {
                retVal.Add(9, "forms-mailForm-scientificFilter-allianceCity");
            }
            return retVal;
        }


        /// <summary>
        /// Builds the scientific label table. Keys 0 to 4 are fixed, and 5 and 6 depend on feature
        /// flags. With only alliance cities enabled, the keys are 0,1,2,3,4,6, so the sixth entry
        /// in enumeration order has key 6. Callers must convert to ScientificReportsTypes by key,
        /// not by position.
        /// </summary>
        private static global::System.Collections.Generic.SortedDictionary<int, string> GetScientificFilters() {
            global::System.Collections.Generic.SortedDictionary<int, string> retVal;
            global::System.Collections.Generic.SortedDictionary<int, string> creatingVal;
            creatingVal = new global::System.Collections.Generic.SortedDictionary<int, string>
            {
                {
                    0,
                    "forms-mailForm-militaryFilter-all"
                },
                {
                    1,
                    "forms-mailForm-scientificFilter-drawings"
                },
                {
                    2,
                    "forms-mailForm-scientificFilter-technologies"
                },
                {
                    3,
                    "forms-mailForm-scientificFilter-raidLocations"
                },
                {
                    4,
                    "forms-mailForm-scientificFilter-teleports"
                }
            };
            retVal = creatingVal;
            // Key 5 matches ScientificReportsTypes.DynamicMines and uses the same feature flag as
            // key 8 of the military table.
            if (global::Assets.Core.Model.AppModel.Settings.Features.DynamicMines.Enabled) {
                retVal.Add(5, "forms-mailForm-scientificFilter-dynamicMine");
            }
            // Key 6 matches ScientificReportsTypes.AllianceCity.
            if (global::Assets.Core.Model.AppModel.Settings.Features.AllianceCitiesEnabled) {
                retVal.Add(6, "forms-mailForm-scientificFilter-allianceCity");
            }
            return retVal;
        }


        /// <summary>
        /// Returns a deferred LINQ query over the user's scientific adviser reports: first ordered
        /// newest first, then filtered by type, then wrapped in Parameters. The ordering, filtering
        /// and wrapping run only when the result is enumerated, and run again on each new
        /// enumeration. dayFormat is copied unchanged into every Parameters and may be null.
        /// </summary>
        public static global::System.Collections.Generic.IEnumerable<global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters> GetScientificMessagesList(global::Assets.Core.Model.Gameplay.UserReadGuard user, MailHelper.ScientificReportsTypes type, string dayFormat = null) {
            global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> orderedMessages = user.Messages.Repository.GetReports(global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId.Scientific);
            // OrderByDescending is stable, so reports with equal Body.Time keep their repository
            // order. Ordering reads m.Body.Time for every report, including reports that a case
            // below later filters out.
            global::System.Linq.IOrderedEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> reportMessages = global::System.Linq.Enumerable.OrderByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.Message , System.DateTime>(orderedMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                    return m.Body.Time;
                }
            );
            // Each named case keeps a subset of the ordered sequence and leaves Parameters.Index
            // at its default. Only GetMilitaryReports sets Index.
            switch (type) {
                // Keeps reports whose body carries a DrawingPart. The null check on Body comes
                // first, so DrawingPart is read only when a body exists.
                case MailHelper.ScientificReportsTypes.Drawings: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return r.Body != null && r.Body.DrawingPart != null;
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps reports whose body has a TechnologyId set.
                case MailHelper.ScientificReportsTypes.Technologies: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return r.Body != null && r.Body.TechnologyId != null;
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps reports whose body has a RaidLocationId set.
                case MailHelper.ScientificReportsTypes.RaidLocations: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return r.Body != null && r.Body.RaidLocationId != null;
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Selects by type id rather than by a body field. Any of the four teleportation
                // outcomes (failed, succeeded, target moved, target inactive) qualifies.
                case MailHelper.ScientificReportsTypes.Teleports: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return ((r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.TeleportationFailed) || (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.TeleportationSucceeded)) || (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.TeleportationTargetHasMoved) || (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.TeleportationTargetIsInactive);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Only the DynamicMineTargetMineCantBeAttacked type counts as a dynamic mine
                // report here.
                case MailHelper.ScientificReportsTypes.DynamicMines: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.DynamicMineTargetMineCantBeAttacked;
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps the two alliance city outcomes: units moved back and city deleted.
                case MailHelper.ScientificReportsTypes.AllianceCity: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.AllianceCityUnitsMoveBack) || (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.AllianceCityDeleted);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Handles All and any unnamed value by returning every scientific report, newest
                // first, with no filtering.
                default: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(reportMessages, r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
            }
        }


        /// <summary>
        /// Unlike the military and scientific getters, this method chooses which adviser category
        /// to read instead of filtering one list. Carvans reads Trade, Alliance reads Diplomatic,
        /// and All or any other value reads both. Each branch orders its messages newest first by
        /// Body.Time before wrapping them, and the result is deferred just like the other getters.
        /// </summary>
        public static global::System.Collections.Generic.IEnumerable<global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters> GetSocialReports(global::Assets.Core.Model.Gameplay.UserReadGuard user, MailHelper.SocialReportsTypes type, string dayFormat = null) {
            switch (type) {
                case MailHelper.SocialReportsTypes.Carvans: {
                    // Caravan reports are exactly the Trade adviser's reports, with no further
                    // filtering.
                    global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> tradeMessages = user.Messages.Repository.GetReports(global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId.Trade);
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.OrderByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.Message, System.DateTime>(tradeMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                                    return m.Body.Time;
                                }
                            ), reportMessage => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = reportMessage,
                        DayFormat = dayFormat
                    }
                    );
                }
                case MailHelper.SocialReportsTypes.Alliance: {
                    // Alliance reports are exactly the Diplomatic adviser's reports.
                    global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> diplomaticMessages = user.Messages.Repository.GetReports(global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId.Diplomatic);
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.OrderByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.Message, System.DateTime>(diplomaticMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                                    return m.Body.Time;
                                }
                            ), reportMessage => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = reportMessage,
                        DayFormat = dayFormat
                    }
                    );
                }
                default: {
                    // The array overload of GetReports reads both categories together. Sorting
                    // after the merge interleaves them by time: trade reports at minutes 30 and 10
                    // and a diplomatic report at minute 20 come out as 30, 20, 10 rather than
                    // grouped by adviser.
                    global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> reportMessages = user.Messages.Repository.GetReports(new global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId[]{
                            global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId.Diplomatic,
                            global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId.Trade
                        }
                        );
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.OrderByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.Message, System.DateTime>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                                    return m.Body.Time;
                                }
                            ), reportMessage => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = reportMessage,
                        DayFormat = dayFormat
                    }
                    );
                }
            }
        }


        /// <summary>
        /// Returns a deferred query over the Military adviser's reports, ordered newest first. Most
        /// cases hand the decision to AdvisersReportHelper, passing the message's BattleResult and
        /// sometimes its TypeId. This method does not read the feature flags that gate the filter
        /// labels, so a type can be passed even when its label is hidden.
        /// </summary>
        public static global::System.Collections.Generic.IEnumerable<global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters> GetMilitaryReports(global::Assets.Core.Model.Gameplay.UserReadGuard user, MailHelper.MilitaryReportsTypes type, string dayFormat = null) {
            global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> orderedMessages = user.Messages.Repository.GetReports(global::Assets.Core.Model.Gameplay.Messages.AdviserTypeId.Military);
            // Sorting happens once, before the switch, so every case below returns its subset in
            // newest-first order.
            global::System.Linq.IOrderedEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> reportMessages = global::System.Linq.Enumerable.OrderByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.Message , System.DateTime>(orderedMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                    return m.Body.Time;
                }
            );
            switch (type) {
                // Whether a report counts as a robbery is decided by
                // AdvisersReportHelper.IsRobbery, from both the battle result and the type id.
                case MailHelper.MilitaryReportsTypes.Robbery: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) =>
                                {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsRobbery(r.Body.BattleResult, r.Body.TypeId);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Intelligence reports are chosen by AdvisersReportHelper.IsIntelligence, from the
                // same two inputs as robbery.
                case MailHelper.MilitaryReportsTypes.Intelligence: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsIntelligence(r.Body.BattleResult, r.Body.TypeId);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Matches reports of type TroopsSentBack or ReinforcmentArrived. This case alone
                // uses the indexed Select overload, so Index is the position within the filtered
                // newest-first sequence. The newest reinforcement report gets 0 and the next gets
                // 1, however many other military reports lie between them.
                case MailHelper.MilitaryReportsTypes.Reinforcement: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.TroopsSentBack) || (r.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.ReinforcmentArrived);
                                }
                            ), (r, index) => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Index = index,
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps reports whose battle took place in the user's sector, as judged by
                // IsUserSector from the battle result alone.
                case MailHelper.MilitaryReportsTypes.InSector: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsUserSector(r.Body.BattleResult);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps battles at mine locations. This is the type whose filter label depends on
                // ResourceMinesEnabled.
                case MailHelper.MilitaryReportsTypes.InLocation: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsMineLocation(r.Body.BattleResult);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps battles at raid locations, as judged by IsRaidLocation.
                case MailHelper.MilitaryReportsTypes.InRaidLocation: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsRaidLocation(r.Body.BattleResult);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps battles at tower locations, as judged by IsTowerLocation. The enum member
                // keeps its own spelling, InEmmiter.
                case MailHelper.MilitaryReportsTypes.InEmmiter: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsTowerLocation(r.Body.BattleResult);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Keeps battles at dynamic mine locations, as judged by IsDynamicMineLocation.
                case MailHelper.MilitaryReportsTypes.DynamicMines: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsDynamicMineLocation(r.Body.BattleResult);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // The AllianceCity filter delegates to IsClanCity on the battle result.
                case MailHelper.MilitaryReportsTypes.AllianceCity: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(reportMessages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message r) => {
                                    return global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.AdvisersReportHelper.IsClanCity(r.Body.BattleResult);
                                }
                            ), r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
                // Handles All and any unnamed value by returning every military report, newest
                // first, with no filtering.
                default: {
                    return global::System.Linq.Enumerable.Select<global::Assets.Core.Model.Gameplay.Messages.Data.Message, global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters>(reportMessages, r => new global::Assets.Mobile.ViewModel.Base.Forms.MailForm.AdvisersReportsItems.BaseReportContext.Parameters {
                        Message = r,
                        DayFormat = dayFormat
                    }
                    );
                }
            }
        }


        /// <summary>
        /// Scans every message in the repository, not just one adviser's reports, and returns true
        /// at the first ReinforcmentArrived message whose UserIdFrom is set and equal to 0. A
        /// message whose sender id is null never matches, because the lifted comparison with 0L is
        /// false for null. FirstOrDefault stops at the first hit.
        /// </summary>
        public static bool ContainsReinforcementReport(global::Assets.Core.Model.Gameplay.UserReadGuard user) {
            global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> messages = user.Messages.Repository.Messages;
            return (global::System.Linq.Enumerable.FirstOrDefault<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(messages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                            return ((m.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.ReinforcmentArrived)) && ((((global::System.Nullable<long>) m.Body.UserIdFrom) == 0L) && m.Body.UserIdFrom.HasValue);
                        }
                    ) != null);
        }


        /// <summary>
        /// Returns true if any message is a DrawingPartArrived whose drawing part type equals the
        /// id that StaticData.GetDrawingId returns for 1076. The &amp;&amp; short-circuits, so
        /// DrawingPart is read only on messages of that type.
        /// </summary>
        public static bool ContainsFirstScrollReport(global::Assets.Core.Model.Gameplay.UserReadGuard user) {
            global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> messages = user.Messages.Repository.Messages;
            return (global::System.Linq.Enumerable.FirstOrDefault<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(messages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                            return ((m.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.DrawingPartArrived) && (m.Body.DrawingPart.TypeId == global::Assets.Core.Model.Gameplay.Static.StaticData.GetDrawingId(1076)));
                        }
                    ) != null);
        }


        /// <summary>
        /// Returns true if any BattleResult message has an AttackerUserId equal to the negated
        /// current AppModel.UserId. With UserId 42, a match needs an AttackerUserId of -42.
        /// BattleResult is read only after the type check passes.
        /// </summary>
        public static bool ContainsFirstBattleReport(global::Assets.Core.Model.Gameplay.UserReadGuard user) {
            global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.Message> messages = user.Messages.Repository.Messages;
            return (global::System.Linq.Enumerable.FirstOrDefault<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(messages, (global::Assets.Core.Model.Gameplay.Messages.Data.Message m) => {
                            return ((m.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.BattleResult) && (m.Body.BattleResult.AttackerUserId == -1L * global::Assets.Core.Model.AppModel.UserId));
                        }
                    ) != null);
        }


        /// <summary>
        /// The order of checks sets the priority. A missing message or body gives empty text.
        /// Tournament info comes first, then four alliance-related type ids, then a non-empty
        /// BanReason, then Body.Text. For example, a message that carries both tournament info and
        /// a ban reason shows the tournament text. The method never returns null.
        /// </summary>
        public static string GetMessageText(global::Assets.Core.Model.Gameplay.Messages.Data.Message message) {
            if (((message == null) || (message.Body == null))) {
                return string.Empty;
            }
            // Tournament info is checked before the type id, so it wins for any message type that
            // carries it.
            if (message.Body.TournamentInfo != null) {
                return MailHelper.GetTournamentMessageText(message);
            }
            // Each type-specific formatter returns an empty string when its lookup data is
            // missing; it does not fall through to Body.Text. An AllianceCityUpgradeStart message
            // whose initiator is unknown therefore shows nothing.
            if ((message.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.AllianceAcceptedHelpMessage)) {
                return MailHelper.GetAllianceAcceptedHelpMessageText(message);
            }
            if ((message.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.AllianceCityBuyResourcesResult)) {
                return MailHelper.GetAllianceCityBuyResourcesMessageText(message);
            }
            if ((message.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.AllianceCityUpgradeStart)) {
                return MailHelper.GetAllianceCityUpgradeStartMessageText(message);
            }
            if ((message.Body.TypeId == global::Assets.Core.Model.Gameplay.Messages.Data.MessageTypeId.AllianceCityTechnologyUpgradeStart)) {
                return MailHelper.GetAllianceCityTechnologyUpgradeStartMessageText(message);
            }
            // IsNullOrEmpty means an empty ban reason falls through to the plain text.
            if (!string.IsNullOrEmpty(message.Body.BanReason)) {
                return message.Body.BanReason;
            }
            return (message.Body.Text ?? string.Empty);
        }


        /// <summary>
        /// Returns a deferred query of the user's dialogs. Dialogs with blacklisted users and the
        /// dialog whose UserId is the user's own id are left out. Dialogs with unread messages come
        /// first, and each group is ordered by its last message's time, newest first. Because of
        /// deferred execution, the blacklist is consulted when the result is enumerated, not when
        /// this method is called.
        /// </summary>
        public static global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog> GetDialogs(global::Assets.Core.Model.Gameplay.UserReadGuard user) {
            global::System.Collections.Generic.ICollection<long> blackList = user.Messages.BlackList;
            global::System.Collections.Generic.IEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog> availibleDialogs = global::System.Linq.Enumerable.Where<global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog>(user.Messages.Repository.Dialogs, d => (!blackList.Contains(d.UserId) && (d.UserId != user.Id)));
            // Ordering a bool descending puts true before false, so every dialog with UnreadCount
            // above 0 comes ahead of every fully read one. A dialog with 2 unread messages whose
            // last message is 10 minutes old comes before a read dialog whose last message is 1
            // minute old.
            global::System.Linq.IOrderedEnumerable<global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog> unreadFirstDialogs = global::System.Linq.Enumerable.OrderByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog , bool>(availibleDialogs, (global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog d) => {
                    return d.UnreadCount > 0;
                }
            );
            // Within each unread/read group, sorts by the Body.Time of the last element of
            // d.Messages, newest first. A dialog with no messages maps to default(DateTime), the
            // smallest value, so it sorts last in its group.
            return global::System.Linq.Enumerable.ThenByDescending<global::Assets.Core.Model.Gameplay.Messages.Data.MessageDialog , System.DateTime>(unreadFirstDialogs, d => {
                    global::Assets.Core.Model.Gameplay.Messages.Data.Message lastMessage = global::System.Linq.Enumerable.LastOrDefault<global::Assets.Core.Model.Gameplay.Messages.Data.Message>(d.Messages);
                    return ((lastMessage != null) ? lastMessage.Body.Time : default(global::System.DateTime));
                }
            );
        }


        /// <summary>
        /// Picks a localization key from one of three families, depending on the tournament's bonus
        /// flags and message subtype, then formats it with the tournament name and point totals.
        /// The number and meaning of the format arguments differ between the branches. A subtype
        /// that a branch does not map leaves the key empty, and the result is then an empty string.
        /// The same happens when Localize returns an empty string.
        /// </summary>
        private static string GetTournamentMessageText(global::Assets.Core.Model.Gameplay.Messages.Data.Message message) {
            if (((message == null) || (message.Body == null) || (message.Body.TournamentInfo == null))) {
                return string.Empty;
            }
            string localizationKey = string.Empty;
            global::Assets.Core.Model.Gameplay.Messages.Data.TournamentMessageInfo tournament = message.Body.TournamentInfo;
            // First branch: the tournament grants neither alliance points nor alliance rating
            // bonuses, so the key depends on the user's own award level.
            if ((!tournament.HasAlliancePointsBonus && !tournament.HasAllianceRatingBonus)) {
                switch (tournament.UserMessageSubType) {
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentUserMessageSubType.MaxAward: {
                        localizationKey = "tools-adviserReports-tournament-totalSuccess";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentUserMessageSubType.NotMaxAward: {
                        localizationKey = "tools-adviserReports-tournament-partialSuccess";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentUserMessageSubType.WithoutAward: {
                        localizationKey = "tools-adviserReports-tournament-noReward";
                        break;
                    }
                }
                // The user's total is summed from UserPointsGathered by TournamentHelper. The
                // template then receives {0} the tournament name, {1} that total and {2} the
                // alliance points gathered.
                long gatheredPoints = global::Assets.Mobile.ViewModel.Base.Helpers.TournamentHelper.GetTotalCollectedUserPoints(tournament.UserPointsGathered);
                string allianceLocalizedReportMessage = !string.IsNullOrEmpty(localizationKey) ? global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize(localizationKey) : null;
                return (string.IsNullOrEmpty(allianceLocalizedReportMessage) ? string.Empty : string.Format(allianceLocalizedReportMessage, tournament.Name, gatheredPoints, tournament.AlliancePointsGathered));
            }
            else if ((tournament.PureAllianceTourmanent && tournament.HasAllianceRatingBonus && !tournament.HasAlliancePointsBonus)) {
                // Reached only when at least one alliance bonus flag is set. This branch takes
                // pure alliance tournaments that grant a rating bonus but no points bonus. It is
                // the only branch that maps ConsolationAward.
                switch (tournament.AllianceMessageSubType) {
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.MaxAward: {
                        localizationKey = "tools-adviserReports-tournament-allianceRatingOnly-totalSuccess";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.SomeAward: {
                        localizationKey = "tools-adviserReports-tournament-allianceRatingOnly-partialSuccess";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.NoAward: {
                        localizationKey = "tools-adviserReports-tournament-allianceRatingOnly-noReward";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.ConsolationAward: {
                        localizationKey = "tools-adviserReports-tournament-allianceRatingOnly-consolationAward";
                        break;
                    }
                }
                string pureAllianceLocalizedReportMessage = !string.IsNullOrEmpty(localizationKey) ? global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize(localizationKey) : null;
                // Rating-only templates receive two arguments: {0} the tournament name and {1} the
                // alliance points gathered.
                return (string.IsNullOrEmpty(pureAllianceLocalizedReportMessage) ? string.Empty : string.Format(pureAllianceLocalizedReportMessage, tournament.Name, tournament.AlliancePointsGathered));
            }
            else {
                // Covers every remaining case: any tournament with an alliance points bonus, and a
                // rating bonus on a tournament that is not pure alliance. ConsolationAward is not
                // mapped here, so the key stays empty unless the midpoint override below replaces
                // it.
                switch (tournament.AllianceMessageSubType) {
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.MaxAward: {
                        localizationKey = "tools-adviserReports-tournament-alliance-totalSuccess";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.SomeAward: {
                        localizationKey = "tools-adviserReports-tournament-alliance-partialSuccess";
                        break;
                    }
                    case global::Assets.Core.Model.Gameplay.Messages.Data.TournamentAllianceMessageSubType.NoAward: {
                        localizationKey = "tools-adviserReports-tournament-alliance-noReward";
                        break;
                    }
                }
                // The variable named now holds the tournament start date, not the current time.
                // middle is the start plus half the duration.
                System.DateTime now = tournament.TournamentStartDate;
                System.DateTime end = tournament.TournamentEndDate;
                // Worked example: a start at hour 0 and an end at hour 10 give a middle at hour 5.
                // A TrialFinishExpectedDate at hour 6 triggers the override, while hour 5 exactly
                // does not, because the comparison is strict. A missing date never triggers it.
                System.DateTime middle = now.AddMilliseconds((end - now).TotalMilliseconds / 2);
                bool allianceDataUnavailable = tournament.TrialFinishExpectedDate.HasValue && tournament.TrialFinishExpectedDate.Value > middle;
                // The override replaces whichever key the subtype switch chose, including an empty
                // one, so this message can appear even for an unmapped subtype.
                if (allianceDataUnavailable) {
                    localizationKey = "tools-adviserReports-tournament-alliance-joinedAllianceAfterTournamentsMiddle";
                }
                // The user's alliance points are cast to long. The template receives {0} the name,
                // {1} those points and {2} the alliance points gathered.
                long gatheredPoints = (long) tournament.AllianceUserPointsGathered;
                string localizedReportMessage = !string.IsNullOrEmpty(localizationKey) ? global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize(localizationKey) : null;
                return (string.IsNullOrEmpty(localizedReportMessage) ? string.Empty : string.Format(localizedReportMessage, tournament.Name, gatheredPoints, tournament.AlliancePointsGathered));
            }
        }


        /// <summary>
        /// Uses Body.Text as a format template, with {0} the alliance's name and {1} the sector
        /// name of the alliance note's owner. It dereferences message.Body without a check, which
        /// relies on GetMessageText having already rejected a null message or body.
        /// </summary>
        private static string GetAllianceAcceptedHelpMessageText(global::Assets.Core.Model.Gameplay.Messages.Data.Message message) {
            if ((message.Body.Text == null) || !message.Body.AllianceId.HasValue) {
                return string.Empty;
            }
            // Two chained lookups: from the alliance id to its note, then from the note's
            // OwnerUserId to that user's note. A null result at either step yields an empty
            // string.
            global::Assets.Core.Model.Gameplay.Alliances.Notes.AllianceNote allianceNote = global::Assets.Core.Model.AppModel.AllianceNotes[message.Body.AllianceId.Value];
            if (allianceNote == null) {
                return string.Empty;
            }
            var helpedUserNote = global::Assets.Core.Model.AppModel.UserNotes[allianceNote.OwnerUserId];
            if (helpedUserNote == null) {
                return string.Empty;
            }
            return string.Format(message.Body.Text, allianceNote.Name, helpedUserNote.SectorName);
        }


        /// <summary>
        /// An initiator id of 0 counts as no initiator, and the method returns an empty string.
        /// </summary>
        private static string GetAllianceCityBuyResourcesMessageText(global::Assets.Core.Model.Gameplay.Messages.Data.Message message) {
            if (((message.Body == null) || (message.Body.AllianceCityMessageInfo == null) || (message.Body.AllianceCityMessageInfo.AllianceResources == null) || (message.Body.AllianceCityMessageInfo.UserInitiator == 0L))) {
                return string.Empty;
            }
            global::Assets.Core.Model.Gameplay.Messages.Data.AllianceCityMessageInfo allianceCityMessageInfo = message.Body.AllianceCityMessageInfo;
            var userInitiatorNote = global::Assets.Core.Model.AppModel.UserNotes[allianceCityMessageInfo.UserInitiator];
            if (userInitiatorNote == null) {
                return string.Empty;
            }
            // Cash is checked before tech points. When both are positive, only the cash amount is
            // reported. When neither is positive, the result is empty.
            if (allianceCityMessageInfo.AllianceResources.Cash > 0.0) {
                // Localize receives the key, then the initiator's sector name and the amount,
                // which fill the template's arguments in that order.
                return global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("tools-adviserReports-allianceCityBuyResources-cash", userInitiatorNote.SectorName, allianceCityMessageInfo.AllianceResources.Cash);
            }
            if (allianceCityMessageInfo.AllianceResources.TechPoints > 0.0) {
                return global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("tools-adviserReports-allianceCityBuyResources-techPoints", userInitiatorNote.SectorName, allianceCityMessageInfo.AllianceResources.TechPoints);
            }
            return string.Empty;
        }


        /// <summary>
        /// Formats the city upgrade notice from the initiator's sector name and the CityLevel in
        /// the message. A zero initiator id, or an initiator with no user note, yields an empty
        /// string.
        /// </summary>
        private static string GetAllianceCityUpgradeStartMessageText(global::Assets.Core.Model.Gameplay.Messages.Data.Message message) {
            if (((message.Body == null) || (message.Body.AllianceCityMessageInfo == null) || (message.Body.AllianceCityMessageInfo.UserInitiator == 0L))) {
                return string.Empty;
            }
            var userInitiatorNote = global::Assets.Core.Model.AppModel.UserNotes[message.Body.AllianceCityMessageInfo.UserInitiator];
            if (userInitiatorNote == null) {
                return string.Empty;
            }
            return global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("tools-adviserReports-allianceCityUpgradeStart", userInitiatorNote.SectorName, message.Body.AllianceCityMessageInfo.CityLevel);
        }


        /// <summary>
        /// Resolves the message's TechnologyId to a technology type through the static
        /// AllianceCityData. An id with no type yields an empty string. Otherwise the notice names
        /// the initiator's sector and the technology's localized Name.Value.
        /// </summary>
        private static string GetAllianceCityTechnologyUpgradeStartMessageText(global::Assets.Core.Model.Gameplay.Messages.Data.Message message) {
            if (((message.Body == null) || (message.Body.AllianceCityMessageInfo == null) || (message.Body.AllianceCityMessageInfo.UserInitiator == 0L))) {
                return string.Empty;
            }
            var userInitiatorNote = global::Assets.Core.Model.AppModel.UserNotes[message.Body.AllianceCityMessageInfo.UserInitiator];
            if (userInitiatorNote == null) {
                return string.Empty;
            }
            int technologyId = message.Body.AllianceCityMessageInfo.TechnologyId;
            var technologyType = global::Assets.Core.Model.Gameplay.Static.StaticData.Current.AllianceCityData.GetTechnologyType(technologyId);
            if (technologyType == null) {
                return string.Empty;
            }
            return global::Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("tools-adviserReports-allianceCityTechnologyUpgradeStart", userInitiatorNote.SectorName, technologyType.Name.Value);
        }
    }

}
