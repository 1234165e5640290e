/*
 * Masks offensive text by searching a lowercased copy with three prebuilt trees. Whole words must
 * start and end at non-letter boundaries, word starts need only a leading boundary, and fragments
 * match anywhere. Censor runs all three searches, each producing start/end ranges, then
 * HideResults overwrites those ranges in a copy of the original text with a stub character. A null
 * list given to the constructor leaves its tree null, and that search returns null and is skipped.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;

namespace Assets.Core.Model.Common.ProfanityFilter
{
	public class ProfanityFilter
	{
		private readonly AcTreeNode _rootWords;
		private readonly AcTreeNode _rootWordStarts;
		private readonly AcTreeNode _rootWordParts;

		public ProfanityFilter(IEnumerable<string> words, IEnumerable<string> wordStarts, IEnumerable<string> wordParts)
		{
			_rootWords = words != null ? AcTree.Build(words, false, false) : null;
			_rootWordStarts = wordStarts != null ? AcTree.Build(wordStarts, false, false) : null;
			// Only the fragment tree is built with the first flag set to true, and FindWordParts
			// is the only search that follows Failure links.
			_rootWordParts = wordParts != null ? AcTree.Build(wordParts, true, false) : null;
		}

		/// <summary>
		/// index is where scanning starts, so characters before it are never masked. The character
		/// just before it still decides whether a word may begin there.
		/// </summary>
		public string Censor([NotNull] string text, char stubChar = '*', int index = 0)
		{
			if (string.IsNullOrEmpty(text))
			{
				return text;
			}

			var lowerText = text.ToLower();

			var words = FindWords(lowerText, index);
			var wordStarts = FindWordStarts(lowerText, index);
			var wordParts = FindWordParts(lowerText, index);

			if (words == null && wordStarts == null && wordParts == null)
				return text;

			// Ranges are found in the lowered copy but written into a copy of the original text at
			// the same positions. Overlapping ranges from different searches are simply masked
			// again.
			var sb = new StringBuilder(text);
			HideResults(sb, words, stubChar);
			HideResults(sb, wordStarts, stubChar);
			HideResults(sb, wordParts, stubChar);
			return sb.ToString();
		}

		private List<Result> FindWords(string text, int index)
		{
			return FindWordsImpl(text, index, _rootWords, true);
		}

		private List<Result> FindWordStarts(string text, int index)
		{
			return FindWordsImpl(text, index, _rootWordStarts, false);
		}

		/// <summary>
		/// A match may begin only at the start of the text or right after a non-letter. It is
		/// recorded when the path can't continue: for whole words only if the stopping character is
		/// a non-letter, for word starts at once. Example: in "foo bar" with the word "foo", f, o,
		/// o advance and ' ' has no transition and is a separator. AddResult then gets index 3 and,
		/// if that node's MaxKeywordLength is 3, the range 0..3.
		/// </summary>
		private static List<Result> FindWordsImpl(string text, int index, AcTreeNode root, bool checkEndOfWord)
		{
			if (root == null)
				return null;

			List<Result> results = null;
			var ptr = root;

			for (; index < text.Length; index++)
			{
				if (ptr == root)
				{
					if (index == 0 || IsWordSeparator(text[index - 1]))
					{
						ptr = @ptr.GetTransition(text[index]) ?? root;
					}
				}
				else
				{
					var next = @ptr.GetTransition(text[index]);
					if (next != null)
					{
						ptr = next;
					}
					else
					{
						if (!checkEndOfWord || IsWordSeparator(text[index]))
						{
							AddResult(ref results, ptr, index);
						}
						// After a stop the scan returns to root without retrying the current
						// character. The next character can start a match only if this one was a
						// non-letter.
						ptr = root;
					}
				}
			}

			// The end of the text closes any match in progress and counts as a word boundary, so a
			// whole word that ends the text is found.
			AddResult(ref results, ptr, index);

			return results;
		}

		/// <summary>
		/// Fragments may begin at any position. On a mismatch the scan follows Failure links toward
		/// root until some node has a transition for the character. At root a missing transition
		/// leaves the scan at root. Each position whose node has a nonzero MaxKeywordLength yields
		/// a range ending at that character. The list is returned empty, not null, when nothing
		/// matches.
		/// </summary>
		private List<Result> FindWordParts(string text, int index)
		{
			var root = _rootWordParts;
			if (root == null)
				return null;

			var results = new List<Result>();
			var curr = root;
			for (; index < text.Length; index++)
			{
				AcTreeNode next = null;
				while (next == null)
				{
					next = curr.GetTransition(text[index]);
					if (curr == root)
					{
						break;
					}

					if (next == null)
					{
						curr = curr.Failure;
					}
				}
				curr = next ?? curr;
				var length = curr.MaxKeywordLength;
				if (length > 0)
				{
					// index is the last matched character here, hence the +1: length 3 ending at
					// index 5 starts at 3.
					results.Add(new Result(index - length + 1, length));
				}
			}

			return results;
		}

		private static bool IsWordSeparator(char c)
		{
			// Any non-letter, such as a space, digit or punctuation mark, counts as a boundary.
			return !char.IsLetter(c);
		}

		private static void AddResult(ref List<Result> results, AcTreeNode ptr, int index)
		{
			var length = ptr.MaxKeywordLength;
			if (length == 0)
				return;
			if (results == null)
			{
				results = new List<Result>();
			}

			// index is one past the match here, so there is no +1: length 3 stopped at index 3
			// starts at 0.
			results.Add(new Result(index - length, length));
		}

		private static void HideResults(StringBuilder text, List<Result> results, char stubChar)
		{
			if (results == null)
				return;

			for (var i = 0; i < results.Count; i++)
			{
				var result = results[i];
				// Index2 is exclusive.
				for (var j = result.Index; j < result.Index2; j++)
				{
					text[j] = stubChar;
				}
			}
		}

		private class Result
		{
			public readonly int Index;
			public readonly int Index2;

			public Result(int index, int length)
			{
				Index = index;
				Index2 = index + length;
			}
		}
	}
}
