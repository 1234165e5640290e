using System;
using Assets.Core.Views.Base.Common.Bindings.Geometry;
using Assets.Core.Views.Base.Common.Buttons;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Buttons
{
	[AddComponentMenu("Braredex/NordsMultiHsvBinding")]
	public class NordsMultiHsvBinding : NumericBinding
	{
		#region Fields

		/// <summary>
		/// The target. NGUI image should be on the game object.
		/// </summary>
		public StateController Target;

		#endregion Fields

		#region Implementation

		/// <summary>
		/// Editor Reset fills in Target when the component is first added.
		/// </summary>
		protected void Reset()
		{
			if (Target == false)
				Target = GetComponent<StateController>();
		}

		protected override void OnAwake()
		{
			base.OnAwake();
			if (Target == false)
				Target = GetComponent<StateController>();
		}

		/// <summary>
		/// Translate the value to preset index and changes the sprite with the same index in Presets of Target
		/// </summary>
		/// <param name="val">The value.</param>
		protected override void ApplyNewValue(double val)
		{
			// Convert.ToInt32 rounds halves to even, so 2.5 gives preset 2 and 3.5 gives 4. Values
			// outside the int range throw.
			var presetIndex = Convert.ToInt32(val);
			Target.SetPreset(presetIndex);
		}
		#endregion Implementation
	}
}
