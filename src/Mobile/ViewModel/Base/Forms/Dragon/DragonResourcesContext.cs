/*
 * Groups the display of a dragon resource bundle, with jade, ruby, opal and dragon points each in
 * its own ResourceContext, and derives IsFree. Set stores the bundle and points, then pushes each
 * amount with a flag saying whether the matching missing amount is at most zero. Change events
 * from the four values recompute IsFree from the stored data.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Dragon
{
    using Assets.Core.Model.Gameplay.Dragon;
    using Assets.Core.ViewModel.Common.Contextes;
    using Assets.Core.ViewModel.Common.Contextes.Core;
    using Assets.Core.Views.Base.Common.Misc;
    using Assets.Mobile.ViewModel.Base.Controls;
    using System;

    public class DragonResourcesContext : SimpleContext
    {
        public readonly ResourceContext Jade = new ResourceContext(true);
        public readonly ResourceContext Ruby = new ResourceContext(true);
        public readonly ResourceContext Opal = new ResourceContext(true);
        public readonly ResourceContext DragonPoints = new ResourceContext(true);
        public readonly BoolProperty IsFree = new BoolProperty();

        /// <summary>
        /// The last values passed to Set, read by OnValuesChanged; _dragonPoints stays null until
        /// the first Set.
        /// </summary>
        private DragonResources _resources;
        private double? _dragonPoints;
        private bool _isHideEmpty = true;

        /// <summary>
        /// A change to any of the four values recomputes IsFree.
        /// </summary>
        public DragonResourcesContext()
        {
            Jade.Value.OnChange += OnValuesChanged;
            Ruby.Value.OnChange += OnValuesChanged;
            Opal.Value.OnChange += OnValuesChanged;
            DragonPoints.Value.OnChange += OnValuesChanged;
        }

        /// <summary>
        /// Applies the flag to all four resources at once; the getter returns the last value set
        /// here.
        /// </summary>
        public bool IsHideEmpty
        {
            get { return _isHideEmpty; }
            set
            {
                _isHideEmpty = value;
                Jade.IsHideEmpty = _isHideEmpty;
                Ruby.IsHideEmpty = _isHideEmpty;
                Opal.IsHideEmpty = _isHideEmpty;
                DragonPoints.IsHideEmpty = _isHideEmpty;
            }
        }

        /// <summary>
        /// True when at least one of the four resources is visible.
        /// </summary>
        public bool IsVisible
        {
            get { return Jade.IsVisible || Ruby.IsVisible || Opal.IsVisible || DragonPoints.IsVisible; }
        }

        public void Set(DragonResources resources, string postValue = "", DragonResources missingResources = null,
            double dragonPoints = 0, double missingDragonPoints = 0)
        {
            // Stored before the SetValue calls, so any change handler they raise reads the new
            // data.
            _resources = resources;
            _dragonPoints = dragonPoints;
            // A null bundle shows zero jade, ruby and opal, all marked as sufficient.
            if (resources == null)
            {
                Jade.SetValue(0, postValue, true);
                Ruby.SetValue(0, postValue, true);
                Opal.SetValue(0, postValue, true);
            }
            else
            {
                if (missingResources == null)
                {
                    Jade.SetValue(resources.Jade, postValue, true);
                    Ruby.SetValue(resources.Ruby, postValue, true);
                    Opal.SetValue(resources.Opal, postValue, true);
                }
                else
                {
                    // A resource counts as sufficient when its missing amount is zero or negative,
                    // so a missing 5 marks it short and a missing -3 does not.
                    Jade.SetValue(resources.Jade, postValue, missingResources.Jade <= 0);
                    Ruby.SetValue(resources.Ruby, postValue, missingResources.Ruby <= 0);
                    Opal.SetValue(resources.Opal, postValue, missingResources.Opal <= 0);
                    DragonPoints.SetValue(dragonPoints, postValue, missingDragonPoints <= 0);
                }
            }
            // Dragon points are set in every branch and marked by missingDragonPoints in the same
            // way.
            DragonPoints.SetValue(dragonPoints, postValue, missingDragonPoints <= 0);
        }

        private void OnValuesChanged()
        {
            // Free means there is no bundle or GetAny is near zero, and the dragon points are
            // unset or near zero.
            IsFree.Set((_resources == null || Math.Abs(_resources.GetAny()).IsZero()) &&
                       (!_dragonPoints.HasValue || Math.Abs(_dragonPoints.Value).IsZero()));
        }
    }
}
