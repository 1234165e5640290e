/*
 * Evaluates a tree of wizard conditions against a sequence of integer states, and stores that tree
 * in Unity as a flat list. A type 0 node compares its parts with the states position by position.
 * A type 1 node succeeds if any child succeeds. A type 2 node remembers which children have
 * succeeded across calls, succeeds once all have, and then clears that memory. Root writes the
 * tree out depth-first, recording each node's child count and first-child index, and rebuilds the
 * tree from those after deserialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Json;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.Wizard
{
	[Serializable]
	public class WizardCondition
	{
		[Json, SerializeField]
		private int _type;

		[Json, SerializeField]
		private List<int> _parts;

		[Json, SerializeField]
		private List<int> _options;

		[Json, SerializeField]
		private int _childrenCount;

		[Json, SerializeField]
		private int _indexOfFirstChild;

		[Json, NonSerialized]
		private List<WizardCondition> _innerConditions;

		[NonSerialized]
		private bool[] _results;

		private bool[] Results
		{
			get
			{
				var count = _innerConditions == null ? 0 : _innerConditions.Count;
				// The array is sized once, on first access, from the child count at that moment.
				return _results ?? (_results = new bool[count]);
			}
		}

		/// <summary>
		/// Counts every descendant, not just direct children, so a child's whole subtree can be
		/// skipped in the flat list; type 0 nodes count as zero.
		/// </summary>
		private int TotalChildrenCount
		{
			get
			{
				if (_type == 0 || _innerConditions == null || _innerConditions.Count == 0)
				{
					return 0;
				}

				var total = _innerConditions.Count;
				foreach (var c in _innerConditions)
				{
					total += c.TotalChildrenCount;
				}

				return total;
			}
		}

		internal bool IsApplies(IEnumerable<int> states)
		{
			if (_type == 0)
			{
				return Check(states);
			}

			if (_innerConditions == null || _innerConditions.Count == 0)
			{
				return false;
			}

			if (_type == 1)
			{
				for (var i = 0; i < _innerConditions.Count; i++)
				{
					if (_innerConditions[i].IsApplies(states))
						return true;
				}

				return false;
			}

			if (_type == 2)
			{
				// Children that already succeeded are not evaluated again, so a success on one
				// call still counts on later calls with different states.
				for (var i = 0; i < _innerConditions.Count; i++)
				{
					if (Results[i])
					{
						continue;
					}

					Results[i] = _innerConditions[i].IsApplies(states);
				}

				if (Results.Any(x => !x))
				{
					return false;
				}

				// Once every child has succeeded, the memory is cleared so the next round starts
				// fresh.
				for (var i = 0; i < Results.Length; i++)
				{
					Results[i] = false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Option 0 requires equality, option 1 requires inequality, and any other option accepts
		/// the position; missing options default to 0. Extra states are ignored, and too few states
		/// fail. Example: parts [3,5] with options [0,1] accept states [3,4] and reject [3,5].
		/// </summary>
		private bool Check(IEnumerable<int> checkingState)
		{
			if (checkingState == null || _parts == null || _parts.Count == 0)
				return false;

			IEnumerator<int> enumerator = checkingState.GetEnumerator();
			for (var i = 0; i < _parts.Count; i++)
			{
				if (!enumerator.MoveNext())
				{
					return false;
				}

				var part = _parts[i];
				var option = 0;
				if (_options != null && i < _options.Count)
				{
					option = _options[i];
				}

				switch (option)
				{
					case 0:
						if (part != enumerator.Current)
						{
							return false;
						}

						break;
					case 1:
						if (part == enumerator.Current)
						{
							return false;
						}

						break;
				}
			}

			return true;
		}

		public void ResetResults()
		{
			for (var i = 0; i < Results.Length; i++)
			{
				Results[i] = false;
			}
		}

		[Serializable]
		public class Root : ISerializationCallbackReceiver
		{
			[SerializeField]
			private List<WizardCondition> _conditions;

			[NonSerialized]
			private WizardCondition _root;

			void ISerializationCallbackReceiver.OnAfterDeserialize()
			{
				if (_conditions == null || _conditions.Count == 0)
				{
					_root = null;
					return;
				}

				_root = this.ReadNodeFromSerializedNodes(0);
			}

			void ISerializationCallbackReceiver.OnBeforeSerialize()
			{
				if (_conditions == null)
					_conditions = new List<WizardCondition>();
				else
					_conditions.Clear();
				// RootCondition supplies an empty node when none exists, so at least one entry is
				// written.
				this.AddNodeToSerializedNodes(this.RootCondition);
			}

			public WizardCondition RootCondition
			{
				get
				{
					if (_root != null) return _root;

					if (_conditions != null && _conditions.Count > 0)
					{
						_root = _conditions[0];
					}
					else
					{
						_root = new WizardCondition();
					}

					return _root;
				}
			}

			private WizardCondition ReadNodeFromSerializedNodes(int index)
			{
				var node = _conditions[index];
				if (node._childrenCount > 0)
				{
					node._innerConditions = new List<WizardCondition>();
					var next = 0;
					for (var i = 0; i < node._childrenCount; i++)
					{
						// Each sibling follows the previous sibling's full subtree. For [root, A,
						// a1, a2, B], the root's first child is at 1; A's subtree holds 2 nodes,
						// so B is read at 1+3=4.
						var child = ReadNodeFromSerializedNodes(node._indexOfFirstChild + next);
						next += child.TotalChildrenCount + 1;

						node._innerConditions.Add(child);
					}
				}
				else
				{
					node._innerConditions = null;
				}

				return node;
			}

			private void AddNodeToSerializedNodes(WizardCondition n)
			{
				if (n == null)
					return;

				if (n._innerConditions != null && n._innerConditions.Count > 0)
				{
					if (n._type == 1 || n._type == 2)
					{
						n._childrenCount = n._innerConditions.Count;
						// The node is appended next and its children follow it in pre-order, so
						// the first child lands right after it.
						n._indexOfFirstChild = _conditions.Count + 1;
					}
					else
					{
						// Children of a type 0 node are not written.
						n._childrenCount = 0;
						n._indexOfFirstChild = -1;
					}
				}
				else
				{
					n._childrenCount = 0;
					n._indexOfFirstChild = -1;
				}

				_conditions.Add(n);

				if (n._innerConditions != null && n._childrenCount > 0)
				{
					foreach (var c in n._innerConditions)
					{
						this.AddNodeToSerializedNodes(c);
					}
				}
			}

			public void ResetConditionStates(WizardCondition wc)
			{
				if (wc == null)
					return;

				wc.ResetResults();

				if (wc._innerConditions == null)
					return;

				for (var i = 0; i < wc._innerConditions.Count; i++)
				{
					// Only children that have their own children are visited.
					if (wc._innerConditions[i]._innerConditions != null)
					{
						ResetConditionStates(wc._innerConditions[i]);
					}
				}
			}

			/// <summary>
			/// A null Root converts to null.
			/// </summary>
			public static implicit operator WizardCondition(Root root)
			{
				return root == null ? null : root.RootCondition;
			}
		}
	}
}
