using System.Collections.Generic;

namespace Assets.Core.Model.Common.ProfanityFilter
{
	/// <summary>Builds the Aho-Corasick tree/automaton of a keyword list</summary>
	public static class AcTree
	{
		/// <summary>
		/// Builds the tree of the keywords and returns its root. Each keyword's last node records
		/// the keyword's length (and the keyword itself when addKeywords is set), so a node knows the
		/// longest keyword ending there. With buildFailures every node but the root gets its
		/// Failure link (the node of the longest proper suffix that is also in the tree, the root
		/// when there is none) and takes over the results of that node, so a walk that follows the
		/// links also reports keywords ending inside a longer one. Without it the links stay null,
		/// which suits callers that only match from the root. Empty and null keywords are skipped.
		/// </summary>
		public static AcTreeNode Build(IEnumerable<string> keywords, bool buildFailures, bool addKeywords)
		{
			var root = new AcTreeNode(null, ' ');

			foreach (var keyword in keywords)
			{
				if (string.IsNullOrEmpty(keyword))
				{
					continue;
				}

				var node = root;
				foreach (var c in keyword)
				{
					var next = node.GetTransition(c);
					if (next == null)
					{
						next = new AcTreeNode(node, c);
						node.AddTransition(next);
					}
					node = next;
				}
				node.AddResult(keyword, addKeywords);
			}

			if (buildFailures)
			{
				BuildFailures(root);
			}

			return root;
		}

		/// <summary>
		/// Breadth first, so a node's failure target, which is shallower, is complete before the
		/// node takes over its results.
		/// </summary>
		private static void BuildFailures(AcTreeNode root)
		{
			var queue = new Queue<AcTreeNode>();

			if (root.HasTransitions)
			{
				foreach (var child in root.Transitions)
				{
					child.Failure = root;
					queue.Enqueue(child);
				}
			}

			while (queue.Count > 0)
			{
				var node = queue.Dequeue();
				if (!node.HasTransitions)
				{
					continue;
				}

				foreach (var child in node.Transitions)
				{
					var failure = node.Failure;
					while (failure != root && !failure.ContainsTransition(child.Char))
					{
						failure = failure.Failure;
					}

					child.Failure = failure.GetTransition(child.Char) ?? root;

					child.AddResult(child.Failure);
					queue.Enqueue(child);
				}
			}
		}
	}
}
