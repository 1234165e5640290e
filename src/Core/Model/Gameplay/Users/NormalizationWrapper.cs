using System;
using Assets.Core.Model.Common.Events;
using Assets.Core.Model.Gameplay.Users.Data;

namespace Assets.Core.Model.Gameplay.Users
{
    /// <summary>
    /// Exposes the normalization time, which novice protection uses to measure account age.
    /// </summary>
    public abstract class NormalizationWrapperReadOnly
    {
        protected readonly UserGameData GameData;

        public UserEvent OnNormalized = new UserEvent("OnNormalized");

        protected NormalizationWrapperReadOnly(User user)
        {
            GameData = user.GameData.MustBeUpdatable();
        }

        public DateTime Time
        {
            get { return GameData.NormalizationTime; }
        }
    }

    public class NormalizationWrapper : NormalizationWrapperReadOnly
    {

        public NormalizationWrapper(User user) : base(user)
        {
        }

        /// <summary>
        /// Adds a setter; the read-only base exposes only the getter.
        /// </summary>
        public new DateTime Time
        {
            get { return GameData.NormalizationTime; }
            set { GameData.NormalizationTime = value; }
        }
    }
}
