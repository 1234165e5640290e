using System;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// Boolean property whose default value is false.
	/// </summary>
	public class BoolProperty : Property<bool>
	{
		#region Construction

		public BoolProperty()
		: base()
		{
		}


		public BoolProperty(Context parent)
		: base(parent)
		{
		}

		#endregion


		#region Override

		public override bool IsDefaultValue()
		{
			return __value == false;
		}

		public override void MakeDefaultValue()
		{
			__value = false;
		}


        /// <summary>
        /// bool.ToString gives "True" or "False"; lowering yields "true" or "false".
        /// </summary>
        public string GetCanonicalValue()
        {
            return __value.ToString().ToLower();
        }

		#endregion
	}
}
