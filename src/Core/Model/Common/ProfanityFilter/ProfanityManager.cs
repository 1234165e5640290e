/*
 * Validates and censors player-entered text through one filter built when the class is first used,
 * so AppModel.StringResources must be ready by then. Each Check method combines length and
 * leading-space rules with a test that censoring leaves the text unchanged. Alliance short names
 * skip the filter and use a printable-ASCII rule and a lowercase deny list instead.
 */
using System;
using System.Linq;
using System.Collections.Generic;


namespace Assets.Core.Model.Common.ProfanityFilter
{
	public static class ProfanityManager
	{
		private static readonly ProfanityFilter Filter = ProfanityFilterFactory.Build();

		/// <summary>
		/// Entries are lowercase and are compared against the lowered input; repeated entries are
		/// ignored by the set.
		/// </summary>
		private static readonly HashSet<string> ForbiddenAllianceShortNames = new HashSet<string>
		{
			"eb",
			"as",
			"@s",

			"xui",
			"xu1",
			"xuy",

			"hui",
			"hu1",
			"huy",

			"hyi",
			"hu1",
			"hu9",
			"xu9",
			"hy9",
			"xy9",
			"xyi",
			"xu1",
			"hu1",
			"xy1",
			"hy1",

			"bla",
			"bl@",
			"b1a",
			"b1@",
			"eba",
			"eb@",
			"fuc",
			"ass",
			"@ss",
			"sex",
			"$ex",
			"dic",
			"dik",
			"d1c",
			"d1k",
			"pus",
			"wtf",
			"kut",
			"ruk",
			"bum",
			"cum",
			"fag",
			"gay",
			"gey",
			"g@y",
			"jap",
			"j@p",
			"wop",
			"w0p",
			"loh",
			"l0h",
			"l0x",
			"lox",
			"bl9",
			"b19",
			"jop",
			"j0p",
			"yeb",
			"a$$",
			"@$$"
		};

		public static string Censor(string text)
		{
			return Filter.Censor(text);
		}

		/// <summary>
		/// Passes when the filter masks nothing. Null and empty text also pass, since Censor
		/// returns them as given.
		/// </summary>
		public static bool Check(string text)
		{
			return Filter.Censor(text) == text;
		}

		public static bool CheckUserName(string text)
		{
			// Example: "ab" fails on length, " abc" on the leading space and "a#bc" on the banned
			// character, before the filter runs.
			return !string.IsNullOrEmpty(text)
				&& text.Length >= 3
				&& text.Length <= 15
				&& text[0] != ' '
				&& text.IndexOfAny(new[] { '#', '№' }) == -1
				&& Check(text);
		}

		public static bool CheckAllianceCityName(string text)
		{
			return !string.IsNullOrEmpty(text) && text.Length >= 3 && text.Length <= 20 && text[0] != ' ' && Check(text);
		}

		public static bool CheckChatName(string text)
		{
			return !string.IsNullOrEmpty(text) && text.Length <= 16 && text[0] != ' ' && Check(text);
		}

		public static bool CheckAllianceName(string text)
		{
			return !string.IsNullOrEmpty(text) && text.Length >= 3 && text.Length <= 20 && text[0] != ' ' && Check(text);
		}

		public static bool CheckAllianceShortName(string text)
		{
			if (text == null || (text.Length != 2 && text.Length != 3)) return false;
			// '!' to '~' is printable ASCII without the space, so "A b" fails.
			return text.All(c => '!' <= c && c <= '~') && !ForbiddenAllianceShortNames.Contains(text.ToLower());
		}
	}
}
