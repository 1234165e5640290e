/*
 * Binds to several properties at once and keeps Values, one current T per found property. Bind
 * resolves each path, subscribes to its changes and attaches a helper from CreateHelper. Any
 * change refreshes every entry before the base change handling runs.
 */
using System.Collections.Generic;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Core.Views.Base.Common.Bindings.Core
{
    using Helpers;

    public abstract class MultiPropertiesBinding<T> : MultiBinding
    {
        protected readonly List<Property> _properties = new List<Property>();
        private readonly List<PropertiesHelper<T>> _helpers = new List<PropertiesHelper<T>>();

        protected T[] Values { get; private set; }

        protected override void Bind()
        {
            foreach (var path in Paths)
            {
                var prop = FindProperty(path);
                // Paths whose property isn't found are skipped, so Values indexes follow found
                // properties, not Paths: with three paths and the second missing, Values has
                // length 2.
                if (prop == null)
                    continue;

                prop.OnChange += OnChange;

                var helper = CreateHelper();
                if (helper != null)
                    helper.UpdateGetter(prop);
                // A null helper is still added so that _helpers and _properties stay aligned by
                // index.
                _helpers.Add(helper);
                _properties.Add(prop);
            }

            if (_helpers.Count > 0)
                Values = new T[_helpers.Count];
        }


        protected override void Unbind()
        {
            foreach (var prop in _properties)
            {
                prop.OnChange -= OnChange;
            }

            _properties.Clear();
            _helpers.Clear();
            Values = null;
        }

        protected abstract PropertiesHelper<T> CreateHelper();

        protected override void OnChange()
        {
            if (Values == null)
                return;

            for (int i = 0; i < _helpers.Count; ++i)
            {
                var helper = _helpers[i];
                if (helper != null)
                    Values[i] = helper.GetValue();
                else
                {
                    var prop = _properties[i] as Property<T>;
                    Values[i] = prop == null ? default(T) : prop.Value;
                }
            }

            base.OnChange();
        }
    }
}
