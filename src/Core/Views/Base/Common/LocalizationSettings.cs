/*
 * Serializable settings holding a localization switch and a list of supported languages stored as
 * integers.
 */
using System;
using System.Collections.Generic;

namespace Assets.Core.Views.Base.Common
{
	[Serializable]
	public class LocalizationSettings
	{
		public bool EnableLocalization = true;
		public List<int> SupportedLanguages;
	}
}
