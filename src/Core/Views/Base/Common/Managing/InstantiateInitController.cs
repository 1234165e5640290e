using System.Collections.Generic;

namespace Assets.Core.Views.Base.Common.Managing
{
    /// <summary>
    /// Collects the objects enabled while a prefab is being instantiated, so that they can be
    /// started as soon as the instantiation is done instead of on the next frame.
    /// </summary>
    public static class InstantiateInitController
    {
        private static readonly List<IInstantiateInitable> Pending = new List<IInstantiateInitable>();

        public static void AddToInit(IInstantiateInitable item)
        {
            Pending.Add(item);
        }

        /// <summary>
        /// Starts every collected object once and forgets them.
        /// </summary>
        public static void InitAndClear()
        {
            var items = Pending.ToArray();
            Pending.Clear();
            foreach (var item in items)
            {
                item.InstantiateInit();
            }
        }
    }
}
