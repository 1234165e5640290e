/*
 * Installs number formatters on the header's resource entries at Awake, based on inspector flags.
 * Four main resources get threshold shortening when ShrinkBaseResources is set. The other six get
 * plain thousand shortening when AdditionalResourcesContraction is set. A turned-off flag installs
 * a null formatter. The view also copies UseProductionLocalization onto the context.
 */
using System;
using System.Globalization;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common;
using Assets.Core.Views.Base.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.Views.Base.Controls
{
    public class HeaderResourcesView : BaseView<HeaderResourcesContext>
    {
        #region inspector
        public Boolean ShrinkBaseResources;
        /// <summary>
        /// Main resources below this count are shown in full even when shortening is on.
        /// </summary>
        public float ResourcesThreshold = 100000.0f;
        public Boolean AdditionalResourcesContraction;
        /// <summary>
        /// The divisor and cut-off for thousand shortening. Because it is a float, the division
        /// keeps a fraction.
        /// </summary>
        public float Range = 1000.0f;
        public Boolean UseProductionLocalization;
        #endregion

        #region Public methods
        public new void Awake()
        {
            // Context is read only after base.Awake has run.
            base.Awake();
            SetNumberProcessing(Context.Resources.Uranium, ShrinkBaseResources, true);
            SetNumberProcessing(Context.Resources.Titanite, ShrinkBaseResources, true);
            SetNumberProcessing(Context.Resources.Money, ShrinkBaseResources, true);
            SetNumberProcessing(Context.Resources.GoldMoney, ShrinkBaseResources, true);
            SetNumberProcessing(Context.Resources.ProtoCrystals, AdditionalResourcesContraction);
            SetNumberProcessing(Context.Resources.Biochips, AdditionalResourcesContraction);
            SetNumberProcessing(Context.Resources.SkillPoints, AdditionalResourcesContraction);
            SetNumberProcessing(Context.Resources.UpgradeBuilding, AdditionalResourcesContraction);
            SetNumberProcessing(Context.Resources.UpgradeTechnology1, AdditionalResourcesContraction);
            SetNumberProcessing(Context.Resources.UpgradeTechnology2, AdditionalResourcesContraction);
            Context.UseProductionLocalization = UseProductionLocalization;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// mainResource chooses between the threshold formatter and the plain one. A false enable
        /// clears the formatter to null.
        /// </summary>
        private void SetNumberProcessing(ResourceContext resource, Boolean enable, Boolean mainResource = false)
        {
            if (mainResource)
            {
                resource.NumbersProcessing = enable ? FormatNumberWithThreshold : (Func<int, string>)null;
            }
            else
            {
                resource.NumbersProcessing = enable ? FormatNumber : (Func<int, string>)null;
            }
        }

        /// <summary>
        /// With Range 1000, 1500 becomes 1.5 followed by the localized thousand suffix, and 12345
        /// becomes 12.3 with the suffix. 1000 is not above Range, so it is printed as 1000.
        /// </summary>
        private string FormatNumber(int count)
        {
            return count > Range ? string.Format("{0:#.#}{1}", count / Range, Localizer.Instance.Localize("command-shortening-thousand")) : count.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// With the defaults, 99999 is printed in full. 250000 reaches the threshold and shows as
        /// 250 with the suffix. Any count at the default threshold is already above Range.
        /// </summary>
        private string FormatNumberWithThreshold(int count)
        {
            if (count < ResourcesThreshold)
            {
                return count.ToString(CultureInfo.InvariantCulture);
            }

            return count > Range ? string.Format("{0:#.#}{1}", count / Range, Localizer.Instance.Localize("command-shortening-thousand")) : count.ToString(CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
