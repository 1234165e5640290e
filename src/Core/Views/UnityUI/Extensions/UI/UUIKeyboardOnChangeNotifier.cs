/*
 * Turns an InputField's focus and end of editing into open and close callbacks. Update polls focus
 * each frame and fires the open callback once per editing session. The end-edit listener added in
 * Start clears IsOpened and passes the final text to the close subscribers.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Core.Views.UnityUI.Extensions.UI
{
    public class UUIKeyboardOnChangeNotifier : MonoBehaviour
    {
        
        public InputField Input;

        public bool IsOpened { get; private set; }

        private event Action _onOpen;
        private event Action<string> _onClose;

        public void Start()
        {
            // The listener is registered only here, so an Input assigned after Start never reports
            // closing.
            if (Input == null) return;

            Input.onEndEdit.AddListener(str =>
            {
                IsOpened = false;
                if(_onClose != null)
                _onClose(str);
            });
        }

        public void Update()
        {
            if (IsOpened || Input == null) return;

            // Without an open subscriber, focus does not set IsOpened, so it stays false until one
            // subscribes.
            if (Input.isFocused && _onOpen != null)
            {
                IsOpened = true;
                _onOpen();
            }
        }

        public void SubscribeOnOpen(Action callback)
        {
            _onOpen += callback;
        }

        public void SubscribeOnClose(Action<string> callback)
        {
            _onClose += callback;
        }

        public void UnsubscribeOnOpen(Action callback)
        {
            _onOpen -= callback;
        }

        public void UnsubscribeOnClose(Action<string> callback)
        {
            _onClose -= callback;
        }

    }
}
