/*
 * Scopes access to one user's model. The constructor takes the UserWrapper's monitor, waiting up
 * to LockTimeoutMs or not at all with tryEnter, records itself as the thread's current guard and
 * caches the user's game and social data. Dispose releases everything in reverse order and logs
 * when waiting plus holding exceeded LongWaitingLockMs. While the guard is open, its properties
 * forward to the wrapper and its sub-wrappers, mostly through read-only views. A second guard on
 * the same wrapper from the same thread takes no lock and leaves the chain alone, so only the
 * outermost guard releases the monitor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances;
using Assets.Core.Model.Gameplay.AutoRefresh;
using Assets.Core.Model.Gameplay.Bluelight;
using Assets.Core.Model.Gameplay.Character;
using Assets.Core.Model.Gameplay.Chat;
using Assets.Core.Model.Gameplay.Dragon;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.ExternalSlots;
using Assets.Core.Model.Gameplay.Gems;
using Assets.Core.Model.Gameplay.Gifts;
using Assets.Core.Model.Gameplay.Invitation;
using Assets.Core.Model.Gameplay.Inventory;
using Assets.Core.Model.Gameplay.LoyalityProgram;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Messages;
using Assets.Core.Model.Gameplay.Misc;
using Assets.Core.Model.Gameplay.Normalization;
using Assets.Core.Model.Gameplay.Occupation;
using Assets.Core.Model.Gameplay.PromotionOffers;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Raids;
using Assets.Core.Model.Gameplay.ResourcesConversion;
using Assets.Core.Model.Gameplay.SectorScene;
using Assets.Core.Model.Gameplay.SectorScene.Treasure;
using Assets.Core.Model.Gameplay.SessionChest;
using Assets.Core.Model.Gameplay.Shop;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Skills;
using Assets.Core.Model.Gameplay.Stats;
using Assets.Core.Model.Gameplay.Technologies;
using Assets.Core.Model.Gameplay.Triggers;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Gameplay.Vip;
using Assets.Core.Model.Gameplay.Wisdom;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer;
using UnityEngine;

namespace Assets.Core.Model.Gameplay
{
    public class UserReadGuard : IDisposable
    {
        /// <summary>
        /// Dispose compares this against waiting time plus processing time; for example, 250 ms
        /// held after 80 ms of waiting gives 330 and logs a warning.
        /// </summary>
        public const int LongWaitingLockMs = 300;
        /// <summary>
        /// This bounds the blocking wait in the constructor when tryEnter is false; after 10
        /// seconds without the monitor it throws instead of hanging.
        /// </summary>
        private const int LockTimeoutMs = 10000;

        private static readonly ILog Log = LogManager.GetLogger("UserGuard");
        public static bool DisableUserValidation { get; set; }

        #region Direct access

        /// <summary>
        /// These properties read through Wrapper, so after Dispose sets it to null each of them
        /// throws NullReferenceException; Id also throws if the wrapper holds no User.
        /// </summary>
        public long Id { get { return Wrapper.User.Id; } }

        /// <summary>
        /// Revision and MapPos read the GameData cached in the constructor, which is null when the
        /// wrapper had no User, so they throw in that case and after Dispose.
        /// </summary>
        public long Revision { get { return GameData.Revision; } }

        public MapPos MapPos { get { return GameData.MapPos; } }

        public List<long> FriendIds { get { return Wrapper.FriendIds; } }
        #endregion

        #region Raw data fields

        /// <summary>
        /// RawGameData reads the live Wrapper.User.GameData rather than the cached GameData field.
        /// </summary>
        public UserGameData RawGameData { get { return Wrapper.User.GameData; } }

        public UserSocialData RawSocialData { get { return SocialData; } }
        #endregion

        #region Read-only models

        /// <summary>
        /// Most of these return the wrapper's sub-object typed as a read-only view; Buying is
        /// returned as the full BuyingWrapper.
        /// </summary>
        public ConstructionData ConstructionData { get { return GameData.ConstructionData; } }

        public ResourceWrapperReadOnly Resources { get { return Wrapper.Resources; } }

        public MessageWrapperReadonly Messages { get { return Wrapper.Messages; } }

        public KnownUserWrapperReadOnly KnownUsers { get { return Wrapper.KnownUsers; } }

        public SectorWrapperReadOnly Sector { get { return Wrapper.Sector; } }

        public DrawingWrapperReadOnly Drawings { get { return Wrapper.Drawings; } }

        public WorkerWrapperReadOnly Workers { get { return Wrapper.Workers; } }

        public ResearcherWrapperReadOnly Researchers { get { return Wrapper.Researchers; } }

        public StatsWrapperReadOnly Stats { get { return Wrapper.Stats; } }

        public GlobalEventsWrapperReadOnly GlobalEvents { get { return Wrapper.GlobalEvents; } }

        public QuestWrapperReadOnly Quests { get { return Wrapper.Quests; } }

        public TechnologyWrapperReadOnly Technologies { get { return Wrapper.Technologies; } }

        public TroopsWrapperReadOnly Troops { get { return Wrapper.Troops; } }

        public UnitWrapperReadOnly Units { get { return Wrapper.Units; } }

        public ShopWrapperReadOnly Shop { get { return Wrapper.Shop; } }

        public ConstructionWrapperReadOnly Construction { get { return Wrapper.Construction; } }

        public ExperienceWrapperReadOnly Experience { get { return Wrapper.Experience; } }

        public LocationWrapperReadOnly Locations { get { return Wrapper.Locations; } }

        public NormalizationWrapperReadOnly Normalization { get { return Wrapper.Normalization; } }

        public RaidWrapperReadOnly Raids { get { return Wrapper.Raid; } }

        public AllianceWrapperReadOnly Alliance { get { return Wrapper.Alliance; } }

        public BlackMarketWrapperReadOnly BlackMarket { get { return Wrapper.BlackMarket; } }

        public SkillWrapperReadOnly Skills { get { return Wrapper.Skills; } }

        public GameSettingsWrapperReadOnly GameSettings { get { return Wrapper.GameSettings; } }
        public NotificationsWrapperReadOnly Notifications { get { return Wrapper.Notifications; } }

        public LoyalityProgramWrapperReadOnly LoyalityProgram { get { return Wrapper.LoyalityProgram; } }

        public VipWrapperReadOnly Vip { get { return Wrapper.Vip; } }
        public InvitationWrapperReadOnly Invitation { get { return Wrapper.Invitation; } }
        public GemWrapperReadOnly Gem { get { return Wrapper.Gem; } }
        public ChatSettingsWrapperReadOnly ChatSettings { get { return Wrapper.ChatSettings; } }

        public SessionChestWrapperReadOnly SessionChest { get { return Wrapper.SessionChest; } }

        public MapWrapperReadOnly Map { get { return Wrapper.Map; } }

        public InventoryWrapperReadOnly Inventory { get { return Wrapper.Inventory; } }

        public InventoryDestroyerWrapperReadOnly InventoryDestroyers { get { return Wrapper.InventoryDestroyers; } }

        public BuyingWrapper Buying { get { return Wrapper.Buying; } }

        public CharacterWrapperReadOnly Character { get { return Wrapper.Character; } }

        public EffectWrapperReadonly Effect { get { return Wrapper.Effect; } }

        public ResourcesConversionWrapperReadOnly ResourcesConversion { get { return Wrapper.ResourcesConversion; } }

        public BluelightWrapperReadOnly Bluelight { get { return Wrapper.Bluelight; } }

        public DragonWrapperReadOnly Dragon { get { return Wrapper.Dragon; } }

        public GiftsWrapperReadOnly Gifts { get { return Wrapper.Gifts; } }

        public TriggerWrapperReadOnly Triggers { get { return Wrapper.Triggers; } }

        public ExternalBuildingsWrapperReadOnly ExternalBuildings { get { return Wrapper.ExternalBuildings; } }

        public OccupationWrapperReadOnly Occupation { get { return Wrapper.Occupation; } }

        public WisdomWrapperReadOnly Wisdom { get { return Wrapper.Wisdom; } }

        public UserPromotionWrapperReadOnly Promotions { get { return Wrapper.Promotions; } }

        public TreasureWrapperReadOnly Treasure { get { return Wrapper.Treasure; } }

        #endregion

        /// <summary>
        /// ThreadStatic, so each thread sees only the guards it opened itself; the constructor's
        /// nesting check and Current both rely on this per-thread value.
        /// </summary>
        [ThreadStatic]
        private static UserReadGuard _current;

        /// <summary>
        /// Wrapper doubles as the open flag: it is set only after the lock step succeeds or is
        /// skipped for nesting, stays null when tryEnter fails, and is cleared by Dispose.
        /// </summary>
        protected UserWrapper Wrapper;

        protected UserGameData GameData;
        protected UserSocialData SocialData;

        private Stopwatch _swWaiting;
        /// <summary>
        /// True only for the guard that actually took the monitor; nested guards leave it false, so
        /// they never exit the monitor or touch _current.
        /// </summary>
        private bool _locked;
        /// <summary>
        /// Holds the thread's current guard from the moment this one took the lock; Dispose
        /// restores it to _current.
        /// </summary>
        private UserReadGuard _previous;
        /// <summary>
        /// Static, so all guards on all threads share it; it is started or resumed when a lock is
        /// taken and reset on release, so at Dispose its elapsed time is how long the lock was
        /// held.
        /// </summary>
        private static Stopwatch _swProcessing;

        public static UserReadGuard Current { get { return _current; } }

        /// <summary>
        /// False when tryEnter could not get the monitor; callers need to check it before using any
        /// forwarding property.
        /// </summary>
        public bool ContextOpened { get { return Wrapper != null; } }

        public UserReadGuard(UserWrapper wrapper, bool allowNestedContext = false, bool tryEnter = false)
        {
            if (wrapper == null)
            {
                throw new InvalidOperationException("User is not initialized");
            }
            // When this thread already guards the same wrapper, no lock is taken at all and this
            // guard only shares the data; allowNestedContext just silences the warning.
            if (_current != null && _current.Wrapper == wrapper)
            {
                if (!allowNestedContext)
                {
                    Log.WarnFormat("{0} opened inside {1}", GetType().Name, _current.GetType().Name);
                }
            }
            else
            {
                _swWaiting = Stopwatch.StartNew();
                bool locked;
                // tryEnter makes one attempt without waiting; on failure the constructor returns
                // with Wrapper still null, so ContextOpened is false and Dispose does nothing.
                if (tryEnter)
                {
                    locked = Monitor.TryEnter(wrapper);
                    if (!locked)
                        return;
                }
                else
                {
                    locked = Monitor.TryEnter(wrapper, LockTimeoutMs);
                    if (!locked)
                        throw new InvalidOperationException("User lock timeout");
                }
                _swWaiting.Stop();
                // Created lazily on the first lock; later locks restart it from the zero left by
                // Reset.
                if (_swProcessing == null)
                {
                    _swProcessing = Stopwatch.StartNew();
                }
                else
                {
                    _swProcessing.Start();
                }
                // Pushes this guard onto the per-thread chain; Dispose pops it back off in reverse
                // order.
                _previous = _current;
                _current = this;
                _locked = true;
            }
            Wrapper = wrapper;
            // A wrapper without a User still opens, with GameData and SocialData left null.
            GameData = wrapper.User != null ? wrapper.User.GameData : null;
            SocialData = wrapper.User != null ? wrapper.User.SocialData : null;
            InitHash();
        }

        public virtual void Dispose()
        {
            // Copied first because Wrapper is set to null before the monitor on this same object
            // is exited.
            UserWrapper user = Wrapper;
            // Returns early for a guard that never opened or was already disposed, so repeated
            // Dispose calls do nothing further.
            if (user == null)
                return;
            ValidateHash();
            Wrapper = null;
            GameData = null;
            // Nested guards skip this block and only drop their references.
            if (_locked)
            {
                _locked = false;
                _current = _previous;
                _previous = null;
                long waiting = _swWaiting.ElapsedMilliseconds;
                long processing = _swProcessing.ElapsedMilliseconds;
                // Reset stops the shared stopwatch and sets it to zero, so the next lock starts
                // counting from zero.
                _swProcessing.Reset();
                if (processing + waiting > LongWaitingLockMs)
                {
                    // The UserEditGuard subclass is labelled as editing; every other guard is
                    // labelled as reading.
                    Log.WarnFormat("{0} (too slow): {1} ms + waiting {2} ms", this is UserEditGuard ? "User Editing" : "User Reading", processing, waiting);
                }
                // Exits last, after _current is restored and timing is logged, so another thread
                // cannot enter while this guard still counts as current.
                Monitor.Exit(user);
            }
        }

        private void InitHash()
        {
        }

        private void ValidateHash()
        {
        }
    }
}
