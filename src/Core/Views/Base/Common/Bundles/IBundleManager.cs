using System;
using System.Globalization;
using Assets.Core.Model.Common;
using JetBrains.Annotations;

namespace Assets.Core.Views.Base.Common.Bundles
{
    /// <summary>
    /// Progress is cached frames over total frames, e.g. 300 cached of 1200 gives 0.25.
    /// </summary>
    public interface IBundleManager
    {
        [UsedImplicitly]
        event Action<Exception> RequiredDownloadingStarted;

        /// <summary>
        /// Событие конца загрузки обязательной базы
        /// </summary>
        event Action<Exception> RequiredLoaded; 

        /// <summary>
        /// Возвращает текущий чистый прогресс загрузки\кеширования анимаций (Count Cached\Count total frames)
        /// </summary>
        [UsedImplicitly]
        float Progress { get; }

        /// <summary>
        /// Uninitialize is the counterpart of Initialize; the two form a pair.
        /// </summary>
        void Initialize();
        void Uninitialize();
        void SetLocale(CultureInfo culture);
        void Load(GlobalEventGameLoadingProgress progressEvent);
    }
}
