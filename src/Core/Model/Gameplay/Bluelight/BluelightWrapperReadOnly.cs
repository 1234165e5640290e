/*
 * Read-side access to the user's bluelight data, held in the game data captured at construction.
 * Every getter checks HasData first, so a user without bluelight data gets defaults (0, empty,
 * null or -1) instead of an exception. OnOpened and OnChanged are public queues that data updates
 * and commands enqueue states into. GetPointByPrice converts a payment amount into points using a
 * static rate table indexed by the current deposit type.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Bluelight.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Assets.Core.Model.Common.Events;
using System;

namespace Assets.Core.Model.Gameplay.Bluelight {
    public abstract class BluelightWrapperReadOnly {
        public const double PointsPerDollar = 10;

        protected UserGameData GameData;
        public UserEvent<BluelightState> OnOpened = new UserEvent<BluelightState>("BluelightWrapper.OnOpened");
        public UserEvent<BluelightState> OnChanged = new UserEvent<BluelightState>("BluelightWrapper.OnChanged");

        protected BluelightWrapperReadOnly(User user) {
            GameData = user.GameData.MustBeUpdatable();
        }

        protected UserBluelightData BluelightData {
            get {
                return GameData.BluelightData;
            }
        }

        public bool HasData {
            get {
                return BluelightData != null;
            }
        }

        public double PointsOverflow {
            get {
                return !HasData ? 0 : BluelightData.PointsOverflow;
            }
        }

        /// <summary>
        /// States come straight from the dictionary's values, so their order is the dictionary's
        /// enumeration order.
        /// </summary>
        public IEnumerable<BluelightState> States {
            get {
                return HasData ? BluelightData.BluelightByEventIds.Values : Enumerable.Empty<BluelightState>();
            }
        }

        /// <summary>
        /// Null when there is no data or the id is absent, because TryGetValue leaves the out value
        /// at its default.
        /// </summary>
        public BluelightState GetState(long id) {
            if (!HasData) {
                return null;
            }
            BluelightState result;
            BluelightData.BluelightByEventIds.TryGetValue(id, out result);
            return result;
        }

        /// <summary>
        /// Picks the first state that is Active and whose EndTime is still after the game data's
        /// NormalizationTime. An Active state whose end time has passed is skipped.
        /// </summary>
        public BluelightState GetActive() {
            return States.FirstOrDefault(s => s.StateId == BluelightStateId.Active && s.EndTime > GameData.NormalizationTime);
        }

        /// <summary>
        /// Returns -1 when the state is missing. Points is truncated to int before subtracting:
        /// PointsRequired 100 and Points 37.9 give 100 - 37 = 63.
        /// </summary>
        public double GetPointsToNextStep(long id) {
            var state = GetState(id);
            if (state == null) {
                return -1;
            }
            return state.PointsRequired - (int) state.Points;
        }

        public double GetPointsToNextStep(BluelightState state) {
            if (state == null) {
                return -1;
            }
            return state.PointsRequired - (int) state.Points;
        }

        /// <summary>
        /// The rate is looked up by the deposit type cast to int, then the product is rounded.
        /// Price 4.99 at rate 10 gives 49.9, which rounds to 50. Math.Round defaults to rounding
        /// midpoints to even, so 2.5 becomes 2.
        /// </summary>
        public double GetPointByPrice(double price) {
            var rate = StaticData.Current.BluelightCurrencies2[(int) AppModel.Payments.GetDepositType()];
            return Math.Round(price*rate);
        }
    }
}
