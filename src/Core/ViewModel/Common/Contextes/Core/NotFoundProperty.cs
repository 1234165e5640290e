/*
 * Wraps a plain field of an object as a Property through reflection. It reads the field live on
 * each GetRawValue, and it never raises change notifications because nothing here sets the field.
 * Convert copies the current value into a separate Property<T>.
 */
using System;
using System.Reflection;
using JetBrains.Annotations;

namespace Assets.Core.ViewModel.Common.Contextes.Core
{
    internal class NotFoundProperty : Property
    {
        private readonly FieldInfo _field;
        private readonly object _node;

        public NotFoundProperty(FieldInfo field, object node)
        {
            if (field == null)
                throw new ArgumentNullException("field");
            if (node == null)
                throw new ArgumentNullException("node");
            _field = field;
            _node = node;
        }

        /// <summary>
        /// Returns null when T cannot hold the field's type. Example: an int field converts to
        /// Property&lt;object&gt;, but Property&lt;string&gt; gives null. The result is a snapshot
        /// that later field changes do not update.
        /// </summary>
        [CanBeNull]
        public Property<T> Convert<T>()
        {
            if (_field == null || !typeof (T).IsAssignableFrom(GetNestedType()))
                return null;

            var v = (T) GetRawValue();
            return new Property<T>(v);
        }

        public override object GetRawValue()
        {
            return _field.GetValue(_node);
        }

        public override Type GetNestedType()
        {
            return _field.FieldType;
        }
    }
}
