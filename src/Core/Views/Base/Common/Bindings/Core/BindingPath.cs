/*
 * Parses a dot-separated binding path on demand into segments plus an optional depth prefix,
 * either "#n" or "##" for MaxDepth, and walks it through an enumerator. SetPath only stores the
 * string and marks it unparsed. Validate, which GetEnumerator calls, parses it once. Master
 * segments added with AddMasterPath are yielded before the path's own segments, and ToString
 * rebuilds the text from that same enumeration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
	[Serializable]
	public class BindingPath : IBindingPath
	{
		public const int MaxDepth = int.MaxValue;

		[SerializeField]
		private string _pathString;

		private List<string> _paths;
		private bool _parsed;
		/// <summary>
		/// -1 means no depth prefix was given.
		/// </summary>
		private int _depth = -1;

		private readonly List<string> _masterPaths = new List<string>();

		[Obsolete("Do not use this ctor via code. User parametrized one")]
		public BindingPath()
		{ }

		public BindingPath(string path)
		{
			SetPath(path);
		}

		public int Depth { get { return _depth; } }

		public bool IsMaxDepth { get { return _depth == MaxDepth; } }

		public bool HasMasters { get { return _masterPaths.Count > 0; } }

		/// <summary>
		/// After parsing, a bare depth prefix such as "#2" counts as non-empty even with no
		/// segments.
		/// </summary>
		public bool Empty
		{
			get
			{
				if (_parsed)
				{
					return _depth < 0 && (_paths == null || _paths.Count == 0);
				}
				
				return string.IsNullOrEmpty(_pathString);
			}
		}

		public void Validate()
		{
			if (!_parsed)
			{
				ParseString();
				_parsed = true;
			}
		}

		public IPathEnumerator GetEnumerator()
		{
			Validate();
			return new Enumerator(this);
		}

		public void SetPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				_depth = -1;
				_paths = null;
				_pathString = null;
				_parsed = false;
				return;
			}

			_pathString = path;
			_parsed = false;
		}
		
		private void ParseString()
		{
			if (string.IsNullOrEmpty(_pathString))
			{
				_depth = -1;
				_paths = null;
				return;
			}

			_parsed = true;

			if (_paths == null)
			{
				_paths = new List<string>();
			}
			else
			{
				_paths.Clear();
			}

			_depth = -1;

			string[] parts = _pathString.Split('.');

			// Example: "#2.a.b" gives depth 2 and segments a and b. "##.a" fails the number parse,
			// matches the single '#', and gets MaxDepth. A negative number such as "#-1.a" leaves
			// _depth below zero, so "#-1" is kept as an ordinary segment.
			if (_pathString[0] == '#')
			{
				string depth = parts[0];
				depth = depth.Substring(1);
				if (!int.TryParse(depth, out _depth))
				{
					if (depth.Length == 1 && depth[0] == '#')
					{
						_depth = MaxDepth;
					}
				}
				if (_depth >= 0)
				{
					AddPaths(parts, 1);
					return;
				}
			}

			AddPaths(parts);
		}

		private void AddPaths(string[] parts, int startIndex = 0)
		{
			for (int i = startIndex; i < parts.Length; ++i)
			{
				string part = parts[i];
				// Empty pieces from doubled or trailing dots are skipped, so "a..b" yields a and
				// b.
				if (string.IsNullOrEmpty(part))
				{
					continue;
				}

				_paths.Add(part);
			}
		}

		public void AddMasterPath(string mPath)
		{
			// Pieces are stored in reverse and the enumerator reads the list backwards. As a
			// result, each call's segments come out in their written order and the most recently
			// added master comes first. Empty pieces are not filtered here.
			if (mPath.Contains("."))
			{
				string[] pathParts = mPath.Split('.');
				for (int i = pathParts.Length - 1; i >= 0; i--)
				{
					_masterPaths.Add(pathParts[i]);
				}
			}
			else
			{
				_masterPaths.Add(mPath);
			}
		}

		public void ClearMasterPaths()
		{
			_masterPaths.Clear();
		}

		public override string ToString()
		{
			if (!_parsed)
			{
				return _pathString;
			}

			if (_paths == null)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();

			// The depth prefix is written only when there are no masters, because with masters the
			// output starts with the master segments: "#2.a" with master "m" prints "m.a".
			bool hasDepth = _depth >= 0 && !HasMasters;

			if (hasDepth)
			{
				sb.Append('#');
				if (_depth == MaxDepth)
				{
					sb.Append('#');
				}
				else
				{
					sb.Append(_depth);
				}
			}

			IPathEnumerator e = GetEnumerator();
			if (!e.MoveNext())
			{
				return sb.ToString();
			}

			if (hasDepth)
				sb.Append(".");
			
			sb.Append(e.Current);

			while (e.MoveNext())
			{
				sb.Append(".");
				sb.Append(e.Current);
			}

			return sb.ToString();
		}

		private struct Enumerator : IPathEnumerator
		{
			private readonly BindingPath _path;

			private bool _masters;
			private int _pos;

			public Enumerator(BindingPath path)
			{
				_path = path;
				_masters = path.HasMasters;
				// Master enumeration starts one past the end and counts down, then switches to the
				// path's own segments, starting at -1 and counting up.
				_pos = !path.HasMasters ? -1 : path._masterPaths.Count;
			}

			public int Count
			{
				get
				{
					int count = _path._masterPaths.Count;
					if (_path._paths != null)
					{
						count += _path._paths.Count;
					}
					return count;
				}
			}

			public string Current
			{
				get
				{
					List<string> paths = _masters ? _path._masterPaths : _path._paths;
					if (paths == null || _pos < 0 || _pos >= paths.Count)
					{
						return null;
					}

					return paths[_pos];
				}
			}

			public int CurrentAsIndex
			{
				get
				{
					string curr = Current;
					// Accepts only bracketed integers: "[3]" gives 3, while "[]", "[x]" or "3"
					// give -1.
					if (curr == null || curr.Length < 3 || curr[0] != '[' || curr[curr.Length - 1] != ']')
					{
						return -1;
					}

					string sub = curr.Substring(1, curr.Length - 2);
					int res;
					if (!int.TryParse(sub, out res))
					{
						return -1;
					}

					return res;
				}
			}

			public bool CanMoveNext()
			{
				// With no parsed segments nothing is yielded, not even the master segments.
				if (_path._paths == null)
				{
					return false;
				}

				if (_masters)
				{
					// At index 0 the last master has already been yielded. Switching to the path's
					// own segments at -1 lets MoveNext step to 0, and if there are no own
					// segments, enumeration ends here.
					if (_pos == 0)
					{
						if (_path._paths.Count <= 0)
						{
							return false;
						}
						_masters = false;
						_pos = -1;
					}

					return true;
				}

				if (_pos >= _path._paths.Count - 1)
				{
					return false;
				}

				return true;
			}

			public bool MoveNext()
			{
				bool result = CanMoveNext();
				if (result)
				{
					_pos += _masters ? -1 : 1;
				}
				return result;
			}
		}
	}
}
