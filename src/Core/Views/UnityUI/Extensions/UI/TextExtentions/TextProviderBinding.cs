/*
 * Keeps the latest bound string, raises TextChanged only when a different value arrives, and hands
 * the stored text to ITextProvider readers through GetText.
 */
using System;
using Assets.Core.Views.Base.Common.Bindings;

namespace Assets.Core.Views.UnityUI.Extensions.UI.TextExtentions
{
	public class TextProviderBinding : TextBinding, ITextProvider
	{
		public event Action TextChanged;

		string _text = string.Empty;

		public TextProviderBinding ()
		{
		}

		public string GetText ()
		{
			return _text;
		}

		protected override void ApplyNewValue (string newValue)
		{
			if (_text == newValue)
				return;

			_text = newValue;

			if (null != TextChanged)
				TextChanged ();

		}
	}
}
