/*
 * Data binding that turns an integer troop type id into an icon sprite name and passes it to the
 * sprite loader. Bind looks up the property at Path and subscribes only when it is a
 * Property<int>. Each change maps the id to a sprite id and prefixes it according to IconStyle.
 */
namespace Assets.Mobile.Views.Military.Binding
{
    using Assets.Core.Model.Gameplay.Troops;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;
    using Assets.Core.Views.UnityUI.Bindings;
    using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

    using UnityEngine;

    public class MilitaryTroopsIconBinding : SpriteLoaderBinding
    {
        public TroopsIconStyle IconStyle;
        public Property<int> ContentIdInt;

        /// <summary>
        /// Set only after Bind resolves a Property&lt;int&gt;; while it is false, OnChange skips
        /// applying a sprite name.
        /// </summary>
        private bool _isPropertyFind;

        protected override void Bind()
        {
            // A missing property or one that is not Property<int> leaves the binding unsubscribed
            // and the flag false.
            Property property = FindProperty(Path);
            if (property == null)
            {
                return;
            }

            if (!PropertiesHelper.TryGetProperty(property, out ContentIdInt))
            {
                return;
            }

            _isPropertyFind = true;

            property.OnChange += OnChange;
        }

        protected override void OnChange()
        {
            // Defaults to -1 when no typed property was captured.
            long id = -1;
            if (ContentIdInt != null)
            {
                id = ContentIdInt.Value;
            }

            // The base OnChange runs whether or not a new name was applied.
            if (_isPropertyFind)
            {
                ApplyNewValue(GetUnitIconName(id));
            }

            base.OnChange();
        }

        private string GetUnitIconName(long id)
        {
            var troopsTypeId = (TroopsTypeId)id;
            // Strategy and regular unit ids are used as they are; other ids go through
            // GetRegularTroop, which can yield -1.
            long spiteId = troopsTypeId.IsStrategyUnit() || troopsTypeId.IsRegular()
                               ? id
                               : GetRegularTroop(troopsTypeId);

            // For example, a regular id 5 gives "unitIcon_5" for Normal, "unitIconMini_5" for
            // MiniSize and "unitReward_5" for Reward; any other style gives an empty string.
            switch (IconStyle)
            {
                case TroopsIconStyle.Normal:
                    return "unitIcon_" + spiteId;
                case TroopsIconStyle.MiniSize:
                    return "unitIconMini_" + spiteId;
                case TroopsIconStyle.Reward:
                    return "unitReward_" + spiteId;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Tries the mutant-to-regular mapping first and falls back to the red-to-regular mapping
        /// only when that returns null.
        /// </summary>
        private static long GetRegularTroop(TroopsTypeId currentTroopTypeId)
        {
            TroopsTypeId? regularTroopId;

            regularTroopId = TroopsHelper.GetRegularTroopIfCurrentMutant(currentTroopTypeId) ??
                             TroopsHelper.GetRegularTroopIfCurrentRed(currentTroopTypeId);

            // With no mapping it logs an error and returns -1, which then produces a name such as
            // "unitIcon_-1".
            if (!regularTroopId.HasValue)
            {
                Debug.LogErrorFormat("There is no Units with id = {0}", currentTroopTypeId);
                return -1;
            }

            return (int)regularTroopId.Value;
        }
    }
}
