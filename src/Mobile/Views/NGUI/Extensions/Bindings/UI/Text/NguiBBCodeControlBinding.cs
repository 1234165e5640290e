/*
 * Turns the Encoding flag of this GameObject's UITextEffect on or off from a bound boolean. Values
 * are ignored if no UITextEffect is present.
 */
using Assets.Core.Views.Base.Common.Bindings;
using Assets.Mobile.Views.NGUI.Extensions.UI.Text;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI.Text
{
    public class NguiBBCodeControlBinding : BooleanBinding
    {
        private UITextEffect _receiver;

        protected override void OnStart()
        {
            // The receiver is looked up before base.OnStart runs.
            _receiver = gameObject.GetComponent<UITextEffect>();
            base.OnStart();
        }

        protected override void ApplyNewValue(bool newValue)
        {
            if (_receiver != null)
                _receiver.Encoding = newValue;
        }
    }
}
