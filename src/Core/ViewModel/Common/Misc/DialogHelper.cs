/*
 * Maps DialogResult and ErrorDialogResult flag values to localized button captions and back,
 * keeping one caption table per enum keyed by the integer value. FetchButtons and the two
 * text-to-result lookups refill their table on every call, so captions follow the current
 * language. FetchButtonTextByResult reads the table as it is and falls back to the enum name.
 * FetchButtonsName goes through FetchButtons, so its table is filled before any names are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Common.Localization;

namespace Assets.Core.ViewModel.Common.Misc
{
	public static class DialogHelper
	{
		public static readonly ErrorDialogResult[] ButtonsWithTimer = new[] { ErrorDialogResult.Retry, ErrorDialogResult.Relogin };

		/// <summary>
		/// Filled by the Fill methods; each fill overwrites existing entries by key, so repeated
		/// calls add no duplicates.
		/// </summary>
		private static readonly Dictionary<int, string> DialogButtonsText = new Dictionary<int, string>();
		private static readonly Dictionary<int, string> ErrorDialogButtonsText = new Dictionary<int, string>();

		private static void FillButtonsTextDictionary()
		{
			AddButtonText(DialogResult.Ok, "global-app_ok");
			AddButtonText(DialogResult.Cancel, "global-app_cancel");
			AddButtonText(DialogResult.Yes, "global-app_yes");
			AddButtonText(DialogResult.No, "global-app_no");
		}

		private static void FillErrorButtonsTextDictionary()
		{
			AddButtonText(ErrorDialogResult.Yes, "global-app_yes");
			AddButtonText(ErrorDialogResult.No, "global-app_no");
			AddButtonText(ErrorDialogResult.Continue, "global-app_continue");
			AddButtonText(ErrorDialogResult.Retry, "global-app_retry");
			AddButtonText(ErrorDialogResult.Abort, "global-app_abort");
			AddButtonText(ErrorDialogResult.Relogin, "global-app_relogin");
			AddButtonText(ErrorDialogResult.Support, "forms-login-support");
			AddButtonText(ErrorDialogResult.LogOut, "global-app_logoff");
			AddButtonText(ErrorDialogResult.Download, "global-app_download");
			AddButtonText(ErrorDialogResult.Ok, "global-app_ok");
		}

		private static void AddButtonText(DialogResult target, string key)
		{
			var text = Localizer.SafeLocalize(key);
			// If the key has no localized text, the enum member's name becomes the caption.
			if (string.IsNullOrEmpty(text))
			{
				text = target.ToString();
			}

			DialogHelper.DialogButtonsText[(int)target] = text;
		}

		private static void AddButtonText(ErrorDialogResult target, string key)
		{
			var text = Localizer.SafeLocalize(key);
			if (string.IsNullOrEmpty(text))
			{
				text = target.ToString();
			}
			DialogHelper.ErrorDialogButtonsText[(int)target] = text;
		}

		public static string FetchButtonTextByResult(DialogResult result)
		{
			// Before any fill the table is empty, so the enum name is returned.
			return !DialogHelper.DialogButtonsText.TryGetValue((int)result, out string text) ? result.ToString() : text;
		}

		public static string FetchButtonTextByResult(ErrorDialogResult result)
		{
			return !DialogHelper.ErrorDialogButtonsText.TryGetValue((int)result, out string text) ? result.ToString() : text;
		}

		public static DialogResult[] FetchButtons(DialogResult filter)
		{
			DialogHelper.FillButtonsTextDictionary();
			// Filter returns matches in Enum.GetValues order, which is sorted by the unsigned
			// magnitude of the values, so buttons come out in that order.
			List<int> values = DialogHelper.Filter(Enum.GetValues(typeof(DialogResult)), (int)filter);
			var results = new DialogResult[values.Count];
			for (int index = 0; index < results.Length; ++index)
				results[index] = (DialogResult)values[index];
			return results;
		}

		public static ErrorDialogResult[] FetchButtons(ErrorDialogResult filter)
		{
			DialogHelper.FillErrorButtonsTextDictionary();
			List<int> values = DialogHelper.Filter(Enum.GetValues(typeof(ErrorDialogResult)), (int)filter);
			var results = new ErrorDialogResult[values.Count];
			for (int index = 0; index < results.Length; ++index)
				results[index] = (ErrorDialogResult)values[index];
			return results;
		}

		private static List<int> Filter(Array values, int filter)
		{
			var matches = new List<int>(values.Length);
			foreach (var item in values)
			{
				// A member is kept when it shares any bit with the filter: a filter of 5 keeps
				// members valued 1 and 4 but not 2, and a zero-valued member never matches.
				if ((filter & (int)item) > 0)
				{
					matches.Add((int)item);
				}
			}
			return matches;
		}

		public static DialogResult FetchDialogResultByButtonText(string buttonText)
		{
			DialogHelper.FillButtonsTextDictionary();
			// ContainsValue needs an exact caption match while First compares ignoring case; text
			// that matches no caption, including null, yields the value 1.
			return (DialogResult)(!DialogHelper.DialogButtonsText.ContainsValue(buttonText) ? 1 : DialogHelper.DialogButtonsText.First(x => string.Compare(x.Value, buttonText, StringComparison.OrdinalIgnoreCase) == 0).Key);
		}

		public static ErrorDialogResult FetchErrorDialogResultByButtonText(string buttonText)
		{
			DialogHelper.FillErrorButtonsTextDictionary();
			return (ErrorDialogResult)(!DialogHelper.ErrorDialogButtonsText.ContainsValue(buttonText) ? 1 : DialogHelper.ErrorDialogButtonsText.First(x => string.Compare(x.Value, buttonText, StringComparison.OrdinalIgnoreCase) == 0).Key);
		}

		public static string[] FetchButtonsName(DialogResult buttons)
		{
			DialogResult[] results = DialogHelper.FetchButtons(buttons);
			var names = new string[results.Length];
			// Names line up index for index with the order returned by FetchButtons.
			for (int index = 0; index < names.Length; ++index)
				names[index] = DialogHelper.FetchButtonTextByResult(results[index]);
			return names;
		}

		public static string[] FetchButtonsName(ErrorDialogResult buttons)
		{
			ErrorDialogResult[] results = DialogHelper.FetchButtons(buttons);
			var names = new string[results.Length];
			for (int index = 0; index < names.Length; ++index)
				names[index] = DialogHelper.FetchButtonTextByResult(results[index]);
			return names;
		}
	}
}
