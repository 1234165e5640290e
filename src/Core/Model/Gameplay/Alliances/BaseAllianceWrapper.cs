/*
 * Lets an alliance wrapper hold child wrappers and pass Initialize and Clear down to them, in the
 * order they were added, so that one call on the root reaches the whole tree.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;

namespace Assets.Core.Model.Gameplay.Alliances
{
    public abstract class BaseAllianceWrapper
    {
        /// <summary>
        /// Created on the first AddNested call; it stays null for leaf wrappers, and both
        /// traversals then skip it.
        /// </summary>
        private List<BaseAllianceWrapper> _nested;

        protected BaseAllianceWrapper()
        {
        }

        protected void AddNested(BaseAllianceWrapper wrapper)
        {
            if (_nested == null)
            {
                _nested = new List<BaseAllianceWrapper>();
            }

            _nested.Add(wrapper);
        }


        protected virtual void Initialize(Alliance alliance)
        {
            if (_nested != null)
            {
                foreach (var wrapper in _nested)
                {
                    wrapper.Initialize(alliance);
                }
            }
        }

        protected virtual void Clear()
        {
            if (_nested != null)
            {
                foreach (var wrapper in _nested)
                {
                    wrapper.Clear();
                }
            }
        }
    }
}
