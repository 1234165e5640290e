/*
 * Holds one requirement row, either an emitter level or a fortification level at a location, and
 * opens the matching info form on demand. One of two State constructors fixes the requirement
 * kind. Set copies that state into bindable int properties and keeps the location privately.
 * OnOpenRequired then switches on the stored kind to pick the form. Set must run before
 * OnOpenRequired, because the switch reads the property values and the private location.
 */
using System;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
    public class FortificationRequirementItemContext : SimpleContext, ISettableContext<FortificationRequirementItemContext.State>
    {
        #region StateDefinition

        /// <summary>
        /// The numeric values are stored as ints in the RequirementType property and cast back in
        /// OnOpenRequired, so each value must keep matching its case.
        /// </summary>
        public enum RequirementTypeId
        {
            EmitterLevel = 0,
            FortificationLevel = 1
        }

        public class State
        {
            /// <summary>
            /// Emitter-level constructor: FortificationType keeps its enum default. Set still
            /// copies it, but OnOpenRequired ignores it for this kind.
            /// </summary>
            public State(UserRef<Location> locationRef, int requiredLevel)
            {
                RequirementType = RequirementTypeId.EmitterLevel;
                LocationRef = locationRef;
                RequiredLevel = requiredLevel;
            }

            /// <summary>
            /// Fortification-level constructor: the type chosen here is what OnOpenRequired later
            /// passes to the fortification info form.
            /// </summary>
            public State(UserRef<Location> locationRef, TowerFortificationTypeId fortificationType, int requiredLevel)
            {
                RequirementType = RequirementTypeId.FortificationLevel;
                LocationRef = locationRef;
                RequiredLevel = requiredLevel;
                FortificationType = fortificationType;
            }

            public RequirementTypeId RequirementType { get; private set; }
            public TowerFortificationTypeId FortificationType { get; private set; }
            public int RequiredLevel { get; private set; }
            public UserRef<Location> LocationRef { get; private set; }
        }

        #endregion

        #region Contexts

        public readonly IntProperty RequirementType = new IntProperty();
        public readonly IntProperty FortificationTypeId = new IntProperty();
        public readonly IntProperty Level = new IntProperty();
        private UserRef<Location> _locationRef;

        #endregion

        #region ISettableContext<FortificationRequirementItemContext.State> implementation

        /// <summary>
        /// A null state throws here, where FortificationsItemContext.Set silently ignores one.
        /// </summary>
        public void Set(State state)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            RequirementType.Set((int)state.RequirementType);
            FortificationTypeId.Set((int)state.FortificationType);
            Level.Set(state.RequiredLevel);
            _locationRef = state.LocationRef;
        }

        #endregion

        public void OnOpenRequired()
        {
            // The kind is read back from the int property. A value matching neither case reaches
            // the default branch and throws.
            switch ((RequirementTypeId)RequirementType.Value)
            {
                case RequirementTypeId.EmitterLevel:
                    // An emitter requirement opens the emitter info form directly on its Info tab
                    // for the stored location.
                    AppViewModel.Forms.Open(FormType.EmitterInfoForm, new MilitaryEmitterInfoContext.State
                        {
                            LocationRef = _locationRef,
                            TabToOpen = MilitaryEmitterInfoContext.Tab.Info,
                        });
                    break;
                case RequirementTypeId.FortificationLevel:
                    // The fortification type travels through the int property and is cast back
                    // here, so the form receives the same type that Set received.
                    AppViewModel.Forms.Open(FormType.FortificationInfoForm, new FortificationInfoContext.State
                        {
                            LocationRef = _locationRef,
                            FortificationTypeId = (TowerFortificationTypeId)FortificationTypeId.Value
                        });
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
