using System.Globalization;
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
	/// <summary>
	/// String property whose default value is null.
	/// </summary>
	public class StringProperty : Property<string>
	{
		#region Construction

		public StringProperty()
		{
		}

		public StringProperty(string value)
		: base(value)
		{
		}

		#endregion


		#region Setters

		/// <summary>
		/// Numbers are written with the invariant culture, e.g. 1500 as "1500" and 2.5 as "2.5".
		/// </summary>
		public bool Set(int value)
		{
			return Set(value.ToString(CultureInfo.InvariantCulture));
		}

		public bool Set(long value)
		{
			return Set(value.ToString(CultureInfo.InvariantCulture));
		}

		public bool Set(double value)
		{
			return Set(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Sets the text that the localizer gives for the key.
		/// </summary>
		public bool SetLocalizedValue(string key)
		{
			return Set(Localizer.Instance.Localize(key));
		}

		/// <summary>
		/// Sets the localized text for the key, formatted with the arguments.
		/// </summary>
		public bool SetLocalizedValue(string key, params object[] args)
		{
			return Set(Localizer.Instance.Localize(key, args));
		}

		public bool SetFormat(string format, params object[] args)
		{
			return Set(string.Format(format, args));
		}

		#endregion
	}
}
