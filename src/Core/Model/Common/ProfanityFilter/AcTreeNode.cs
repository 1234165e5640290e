/*
 * Holds one state of an Aho-Corasick automaton: child transitions keyed by character, a Failure
 * link set from outside, the keywords ending here and the longest such length. AcSearch follows
 * GetTransition and Failure and reports Keywords wherever HasKeywords is true. Keywords and
 * transitions stay null until something is added, so Transitions must only be read when
 * HasTransitions is true.
 */
using System.Collections.Generic;

namespace Assets.Core.Model.Common.ProfanityFilter
{
	/// <summary>Node of Aho-Corasick tree/automaton</summary>
	public class AcTreeNode
	{
		private Dictionary<char, AcTreeNode> _transitions;
		public AcTreeNode Failure;

		private List<string> _keywords;

		public AcTreeNode(AcTreeNode parent, char c)
		{
			Char = c;
			Parent = parent;
		}

		public char Char { get; private set; }

		public AcTreeNode Parent { get; private set; }

		public bool HasTransitions => _transitions != null;

		public Dictionary<char, AcTreeNode>.ValueCollection Transitions => _transitions.Values;

		public int MaxKeywordLength { get; private set; }

		public bool HasKeywords => _keywords != null;

		public IEnumerable<string> Keywords => _keywords;

		public void AddTransition(AcTreeNode node)
		{
			if (_transitions == null)
			{
				_transitions = new Dictionary<char, AcTreeNode>();
			}

			_transitions.Add(node.Char, node);
		}

		public AcTreeNode GetTransition(char c)
		{
			if (_transitions == null) return null;

			AcTreeNode node;
			return _transitions.TryGetValue(c, out node) ? node : null;
		}

		public bool ContainsTransition(char c)
		{
			return _transitions != null && _transitions.ContainsKey(c);
		}

		/// <summary>
		/// Merges another node's keywords into this one without duplicates, and raises
		/// MaxKeywordLength to that node's value even when it has no keywords.
		/// </summary>
		public void AddResult(AcTreeNode node)
		{
			if (MaxKeywordLength < node.MaxKeywordLength)
			{
				MaxKeywordLength = node.MaxKeywordLength;
			}

			if (node._keywords == null) return;

			if (_keywords == null)
			{
				_keywords = new List<string>();
			}

			foreach (var keyWord in node._keywords)
			{
				if (!_keywords.Contains(keyWord))
				{
					_keywords.Add(keyWord);
				}
			}
		}

		/// <summary>
		/// MaxKeywordLength grows even when addKeyword is false, so a node can report a length
		/// without listing a keyword.
		/// </summary>
		public void AddResult(string result, bool addKeyword)
		{
			if (MaxKeywordLength < result.Length)
			{
				MaxKeywordLength = result.Length;
			}

			if (!addKeyword) return;

			if (_keywords == null)
			{
				_keywords = new List<string>();
			}
			else if (_keywords.Contains(result))
			{
				return;
			}
			_keywords.Add(result);
		}
	}
}
