using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.ViewModel.Common.Contextes
{
	/// <summary>
	/// Context with an enabled state. Enabling runs OnEnabled, then enables the children: every
	/// public instance field that holds a context. Disabling does the same in reverse order.
	/// </summary>
	public class SimpleContext : Context
	{
		private static readonly Dictionary<Type, FieldInfo[]> ChildFields = new Dictionary<Type, FieldInfo[]>();

		private bool _enabled;

		public override bool Enabled
		{
			get { return _enabled; }
		}

		#region Enable / Disable

		protected override void EnableImpl()
		{
			// A repeated Enable is a no-op, as in ContextList.
			if (_enabled)
				return;
			_enabled = true;

			OnEnabled();
			EnableChildren();
		}

		protected override void DisableImpl()
		{
			if (!_enabled)
				return;
			_enabled = false;

			DisableChildren();
			OnDisabled();
		}

		protected virtual void OnEnabled()
		{
		}

		protected virtual void OnDisabled()
		{
		}

		protected virtual void EnableChildren()
		{
			foreach (var child in GetChildren())
				child.Enable();
		}

		protected virtual void DisableChildren()
		{
			foreach (var child in GetChildren())
				child.Disable();
		}

		#endregion

		#region Children

		private IEnumerable<IContext> GetChildren()
		{
			FieldInfo[] fields;
			var type = GetType();
			lock (ChildFields)
			{
				if (!ChildFields.TryGetValue(type, out fields))
				{
					fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
						.Where(f => typeof(IContext).IsAssignableFrom(f.FieldType))
						.ToArray();
					ChildFields.Add(type, fields);
				}
			}

			// A field may still be null, or may point back at this context.
			return fields.Select(f => f.GetValue(this) as IContext)
				.Where(c => c != null && !ReferenceEquals(c, this))
				.ToArray();
		}

		#endregion
	}
}
