using System.Text;
using Assets.Core.Model.Common.Localization;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Core.Views.Base.Common.Bindings.Core.Helpers;

namespace Assets.Core.Views.Base.Common.Bindings
{
    /// <summary>
    /// Two-way text binding: the value at Path, put through the localized Format, goes to
    /// ApplyNewValue; text typed in the view goes back through SetValue (string properties only).
    /// </summary>
    public abstract class TextBinding : Binding
    {
        public string Format = "{0}";

        protected readonly TextPropertiesHelper _helper = new TextPropertiesHelper();

        private Property _property;

        /// <summary>
        /// While set, changes of the bound value are not applied to the view, so a value written
        /// back from the view is not pushed into it again.
        /// </summary>
        protected bool IgnoreChanges { get; set; }

        protected override void Bind()
        {
            _property = FindProperty(Path);
            _helper.UpdateGetter(_property);
            _helper.UpdateSetter(_property);
            Subscribe(_property);
        }

        protected override void Unbind()
        {
            Unsubscribe(ref _property);
            _helper.UpdateGetter(null);
            _helper.UpdateSetter(null);
        }

        protected override void OnChange()
        {
            if (_property != null && !IgnoreChanges)
            {
                var value = _helper.GetValue();
                ApplyNewValue(string.IsNullOrEmpty(Format) ? value : string.Format(LocalizeFormat(Format), value));
            }
            base.OnChange();
        }

        protected void SetValue(string value)
        {
            _helper.SetValue(value);
        }

        protected abstract void ApplyNewValue(string newValue);

        /// <summary>
        /// Replaces each $key$ with its localization, and "$$" with a literal "$". For example,
        /// "{0} $coins$" gives "{0} " plus the localized "coins". An unpaired "$" drops the rest.
        /// </summary>
        public static string LocalizeFormat(string format)
        {
            if (string.IsNullOrEmpty(format) || format.IndexOf('$') < 0)
                return format;

            var result = new StringBuilder();
            var startIndex = 0;
            while (true)
            {
                var findIndex = format.IndexOf('$', startIndex);
                if (findIndex < 0)
                {
                    result.Append(format, startIndex, format.Length - startIndex);
                    break;
                }

                result.Append(format, startIndex, findIndex - startIndex);

                var findEndIndex = format.IndexOf('$', findIndex + 1);
                if (findEndIndex < 0)
                    break;

                if (findEndIndex == findIndex + 1)
                    result.Append('$');
                else
                    result.Append(Localizer.SafeLocalize(format.Substring(findIndex + 1, findEndIndex - findIndex - 1)));

                startIndex = findEndIndex + 1;
            }

            return result.ToString();
        }

        /// <summary>
        /// Escapes markup in a shown value, so "[b]" is shown as typed rather than read as a tag.
        /// </summary>
        public static string EscapeString(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("[", "[[]");
        }
    }
}
