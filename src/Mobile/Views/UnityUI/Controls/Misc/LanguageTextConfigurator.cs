/*
 * At start-up, picks font size, line spacing and wrap modes for a Text from the device culture's
 * language. If there is no Text or the language is unlisted, nothing changes and the Text keeps
 * its own settings.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Common.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Mobile.Views.UnityUI.Controls.Misc
{
	public class LanguageTextConfigurator : MonoBehaviour
	{
		public Text TextComponent;

		[SerializeField]
		private List<Language> _languages;

		[SerializeField]
		private List<FontSettings> _parameters;

		public void Start()
		{
			if (TextComponent == null)
				return;

			var cult = AppModel.Settings.GetDeviceCulture();
			var language = LanguageHelper.GetLanguage(cult.Name);

			// The two serialized lists pair up by position: the language at index i uses the
			// settings at index i.
			var index = _languages.IndexOf(language);
			if (index < 0)
				return;

			var param = _parameters[index];
			TextComponent.fontSize = param.Size;
			TextComponent.lineSpacing = param.LineSpacing;
			TextComponent.horizontalOverflow = param.HorizontalWrapMode;
			TextComponent.verticalOverflow = param.VerticalWrapMode;
		}

		[System.Serializable]
		public class FontSettings
		{
			public int Size;
			public float LineSpacing;
			public HorizontalWrapMode HorizontalWrapMode;
			public VerticalWrapMode VerticalWrapMode;
		}
	}
}
