using System;

namespace Assets.Core.ViewModel.Common.Navigation
{
    /// <summary>
    /// Marks a form context class with the form it belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ViewModelInjectAttribute : Attribute
    {
        public ViewModelInjectAttribute(FormType formType)
        {
            FormType = formType;
        }

        public FormType FormType { get; private set; }
    }
}
