/*
 * Picks an alliance achievement icon from two bound integers: a type id, read through the
 * inherited Path, and a level, read through Level. RegisterPaths adds Level to the base paths, and
 * Bind resolves both properties. OnChange asks the configured icon-name helper for a sprite name
 * and hands it to the base loader.
 */
using Assets.Core.Dependencies.Config;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.UnityUI.Bindings;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.Views.Military.Controls.AllianceAchievements
{
    public class MilitaryAllianceAchievementSpriteLoader : SpriteLoaderBinding
    {
        public BindingPath Level;

        private Property<int> _typeIdProperty;
        private Property<int> _achievementLevel;

        /// <summary>
        /// The base paths are registered first, then Level, so both are known before Bind resolves
        /// them.
        /// </summary>
        protected override void RegisterPaths()
        {
            base.RegisterPaths();
            RegisterPath(ref Level);
        }

        protected override void Bind()
        {
            _typeIdProperty = FindProperty<int>(Path);
            _achievementLevel = FindProperty<int>(Level);

            // Nothing is subscribed unless both paths resolve. A change to either the type id or
            // Level triggers a refresh.
            if (_typeIdProperty == null || _achievementLevel == null)
                return;
            _typeIdProperty.OnChange += OnChange;
            _achievementLevel.OnChange += OnChange;
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _typeIdProperty);
            Unsubscribe(ref _achievementLevel);
        }

        /// <summary>
        /// A null or empty name returns before base.OnChange, so the sprite already shown stays. If
        /// either property is missing, only base.OnChange runs.
        /// </summary>
        protected override void OnChange()
        {
            if (_typeIdProperty != null && _achievementLevel != null)
            {
                var spriteName = ProjectConfigurationObject<MilitaryAllianceAchievementIconNameHelper>
                    .Instance.GetSpriteName(_typeIdProperty.Value, _achievementLevel.Value);

                if (string.IsNullOrEmpty(spriteName))
                    return;

                ApplyNewValue(spriteName);
            }

            base.OnChange();
        }
    }
}
