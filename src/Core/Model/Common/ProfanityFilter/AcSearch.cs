using System.Collections.Generic;
using System.Linq;

namespace Assets.Core.Model.Common.ProfanityFilter
{
	/// <summary>Result of AcSearch</summary>
	public class AcSearchResult
	{
		public readonly int Index;
		public readonly string Keyword;

		public AcSearchResult(int index, string keyword)
		{
			Index = index;
			Keyword = keyword;
		}

		/// <summary>
		/// Index -1 means no match. FindFirst returns this when nothing is found.
		/// </summary>
		public static AcSearchResult Empty = new AcSearchResult(-1, string.Empty);
	}

	/// <summary> AC-search for patterns </summary>
	public class AcSearch
	{
		/// <summary>
		/// Matching walks the tree from this node one character at a time. Transite relies on every
		/// non-root node having a Failure link.
		/// </summary>
		private readonly AcTreeNode _root;

		public AcSearch(IEnumerable<string> keywords)
		{
			_root = AcTree.Build(keywords, true, true);
		}

		/// <summary>Finds all keywords in the text</summary>
		/// <param name="text">Text where words will be searched</param>
		/// <param name="index">From where scan begins</param>
		public List<AcSearchResult> FindAll(string text, int index = 0)
		{
			var results = new List<AcSearchResult>();
			var ptr = _root;

			while (index < text.Length)
			{
				ptr = Transite(ptr, text[index]);
				if (ptr.HasKeywords)
				{
					// Index is where the keyword starts, computed as the end position − length +
					// 1. For example, "ab" ending at position 5 gives Index 4. Results come in
					// order of end position, and overlapping matches are all reported.
					results.AddRange(ptr.Keywords.Select(w => new AcSearchResult(index - w.Length + 1, w)));
				}
				index++;
			}
			return results;
		}

		/// <summary>Finds first keyword in the text</summary>
		/// <param name="text">Text where words will be searched</param>
		/// <param name="index">From where scan begins</param>
		public AcSearchResult FindFirst(string text, int index = 0)
		{
			var ptr = _root;

			while (index < text.Length)
			{
				ptr = Transite(ptr, text[index]);
				if (ptr.HasKeywords)
				{
					// Stops at the first position whose node has keywords. So the result is the
					// match that ends earliest, not the one that starts earliest.
					var keyword = ptr.Keywords.First();
					return new AcSearchResult(index - keyword.Length + 1, keyword);
				}

				index++;
			}
			return AcSearchResult.Empty;
		}

		/// <summary>Checks whether the text contains any keyword</summary>
		/// <param name="text">Text where words will be searched</param>
		/// <param name="index">From where scan begins</param>
		public bool ContainsAny(string text, int index = 0)
		{
			var ptr = _root;

			while (index < text.Length)
			{
				ptr = Transite(ptr, text[index]);
				if (ptr.HasKeywords)
				{
					return true;
				}
				index++;
			}
			return false;
		}

		/// <summary>
		/// Follows Failure links until some node has a transition for ch. If the root has none, the
		/// walk stays at the root.
		/// </summary>
		private AcTreeNode Transite(AcTreeNode ptr, char ch)
		{
			AcTreeNode newPtr = null;
			while (newPtr == null)
			{
				newPtr = ptr.GetTransition(ch);
				// Checked after GetTransition, so the root's own transitions are still tried once.
				if (ptr == _root)
				{
					break;
				}
				if (newPtr == null)
				{
					ptr = ptr.Failure;
				}
			}
			return newPtr ?? ptr;
		}
	}
}
