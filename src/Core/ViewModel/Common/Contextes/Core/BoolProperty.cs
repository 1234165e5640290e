/*
 * A Property<bool> that treats false as its default value and adds readers for the stored flag,
 * both as a bool and as lowercase text.
 */
using System;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	public class BoolProperty : Property<bool>
	{
		#region Construction

		public BoolProperty()
		: base()
		{
		}


		public BoolProperty(bool value)
		: base(value)
		{
		}

		#endregion


		#region Override

		public bool IsDefaultValue()
		{
			return Value == false;
		}

		public void MakeDefaultValue()
		{
			Set(false);
		}


        public bool Read()
        {
            return Value;
        }

        public string GetCanonicalValue()
        {
            // bool.ToString gives "True" or "False", so lowercasing yields "true" or "false".
            return Value.ToString().ToLower();
        }

		#endregion
	}
}
