/*
 * Button that uses reflection to call a public method, found by name, on a given object,
 * optionally passing text typed into an input field. Set must run before OnButtonClick, because it
 * resolves the method, checks its parameters and decides whether the input is shown.
 */
using System;
using System.Reflection;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;

namespace Assets.Mobile.ViewModel.Base.Controls
{
    public class DevelopmentButtonContext : SimpleContext, ISettableContext<DevelopmentButtonContext.State>
    {
        private object _obj;
        private MethodInfo _info;

        public readonly StringProperty ButtonName = new StringProperty();
        public readonly StringProperty Input = new StringProperty();
        public readonly BoolProperty ShowInput = new BoolProperty();

        public DevelopmentButtonContext()
        {
        }

        public void OnButtonClick()
        {
            // Methods with no parameters get null arguments; a single string parameter gets the
            // input text.
            _info.Invoke(_obj, !ShowInput ? null : new object[] { Input.Value });
        }

        public void Set(State value)
        {
            ButtonName.Set(value.Text);
            _obj = value.Obj;
            // GetMethod only finds public members. If no method has that name, _info is null and
            // the next line throws; overloaded names make GetMethod throw AmbiguousMatchException.
            _info = value.Obj.GetType().GetMethod(value.Name);

            var parameters = _info.GetParameters();

            // Only no parameters or one string parameter are accepted. Example: a single int
            // parameter throws here.
            if (parameters.Length > 1 || (parameters.Length == 1 && parameters[0].ParameterType != typeof(string)))
            {
                throw new InvalidOperationException("Invalid method parameters");
            }

            ShowInput.Set(parameters.Length == 1);
        }

        public struct State
        {
            public string Name;
            public string Text;
            public object Obj;
        }
    }
}
