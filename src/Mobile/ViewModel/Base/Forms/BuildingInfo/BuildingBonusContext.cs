/*
 * Fills one row of a building's bonus list. Each public setter builds a private State for one kind
 * of bonus (defence, gem level, extractor rig, functional or general), and SetParameters pushes it
 * into the bound properties. Some setters fill the nested Resources context before SetParameters
 * runs. State.ClearResources decides whether SetParameters then empties Resources again; it
 * defaults to true, so setters that leave it unset clear the resources.
 */
using System.Globalization;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingInfo
{
	public class BuildingBonusContext : SimpleContext
	{
		public readonly StringProperty Name = new StringProperty();
		
		public readonly StringProperty Value = new StringProperty();
		
		public readonly BoolProperty ValueVisibility = new BoolProperty();
		
		public readonly ResourcesContext Resources = new ResourcesContext();
		
		public readonly BoolProperty BonusVisibility = new BoolProperty();
		
		public readonly BoolProperty ResourceBonusVisibility = new BoolProperty();

		public readonly BoolProperty IsResourceProduction=new BoolProperty();
		
		public readonly StringProperty TroopsLimit = new StringProperty();
		

		/// <summary>
		/// By default the value and the bonus are shown and resources are cleared; setters override
		/// only what differs.
		/// </summary>
		private class State
		{
		    public string Name;
		    public string Value;
            public bool ValueVisibility = true;
            public bool BonusVisibility = true;
			public bool ClearResources = true;
			public bool ResourceBonusVisibility;
            public bool IsResourceProduction;
		    public string TroopsLimit;
		}

		public void Set(int bonus)
		{
			// Defence bonus text, for example bonus 15 shows "+15".
			var state = new State
			{
				Name = Localizer.Instance.Localize("model-data-scenes-types-info-buildingTypeInfo-defenceBonus"),
				Value = string.Format("+{0}", bonus)
			};
			SetParameters(state);
		}

		public void SetGems(int level)
		{
			var state = new State
			{
				Name =  Localizer.Instance.Localize("forms-gems-maxGemsLvl"),
				Value = level.ToString(CultureInfo.InvariantCulture)
			};
			SetParameters(state);
		}

		public void SetExtractorRigBonus(BuildingBonus buildingBonus)
		{
			// Changes the caller's BuildingBonus object, and this "%" is the suffix Resources
			// receives below.
			buildingBonus.PostValue = "%";
			// The row counts as a resource bonus when any resource amount exceeds double.Epsilon,
			// and the filled resources are kept rather than cleared.
			var state = new State
			            	{
			            		Name = buildingBonus.Name,
			            		Value = buildingBonus.Value,
			            		ValueVisibility = false,
                                ClearResources = false,
                                ResourceBonusVisibility = (buildingBonus.Resources.GetAny() > double.Epsilon)
			            	};
			Resources.Set(buildingBonus.Resources, buildingBonus.PostValue, null);
			// Titanite and uranium show even at zero, and SetParameters then sets
			// Resources.IsHideEmpty to true after these per-resource flags.
			Resources.Titanite.IsHideEmpty = false;
			Resources.Uranium.IsHideEmpty = false;
			SetParameters(state);
		}

		public void SetFunctionalBonus(BuildingBonus buildingBonus)
		{
			// PostValue is set although no resources are filled here, and the default
			// ClearResources empties them.
			buildingBonus.PostValue = "%";
			var state = new State
			            	{
			            		Name = buildingBonus.Name,
			            		Value = buildingBonus.Value,
			            	};

			SetParameters(state);
		}

	    public void Set(UserReadGuard user, BuildingBonus buildingBonus, bool isResourceProduction)
		{
			// Resources are filled first so IsVisible reflects this bonus. The row shows when it
			// has visible resources or a non-empty value.
			Resources.Set(buildingBonus.Resources, buildingBonus.PostValue, null);
            bool showResourceBonus = Resources.IsVisible;
		    var state = new State
		    {
		        Name = buildingBonus.Name,
		        Value = buildingBonus.Value,
		        ValueVisibility = !string.IsNullOrEmpty(buildingBonus.Value),
		        BonusVisibility =  showResourceBonus|| !string.IsNullOrEmpty(buildingBonus.Value),
                IsResourceProduction = isResourceProduction,
                ClearResources = false,
                ResourceBonusVisibility = showResourceBonus,
                TroopsLimit = buildingBonus.AdditionalValue
		    };

		    SetParameters(state);
		}

		private void SetParameters(State state)
		{
			// A null state leaves every property as it was.
			if (state == null)
				return;
			Name.Set(state.Name);
			Value.Set(state.Value);
			ValueVisibility.Set(state.ValueVisibility);
			BonusVisibility.Set(state.BonusVisibility);
            ResourceBonusVisibility.Set(state.ResourceBonusVisibility);
		    IsResourceProduction.Set(state.IsResourceProduction);
            
            TroopsLimit.Set(state.TroopsLimit);

            Value.Set(state.Value);
			Resources.IsHideEmpty = true;
			// Empties the resources for setters that did not fill them.
			if (state.ClearResources)
			{
				Resources.Set(null, string.Empty, null);
			}
		}

	}

}
