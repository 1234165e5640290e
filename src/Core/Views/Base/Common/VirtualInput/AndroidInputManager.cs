using System;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Common.Localization;
using UnityEngine;

namespace Assets.Core.Views.Base.Common.VirtualInput
{
    public class AndroidInputManager : MonoBehaviour
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        public const int MaxLines = 10;
        public const int MaxLength = 140;
        public const string ManagerInstanceName = "AndroidInputListener";
        private static IAndroidInputListener _listener;
        private static AndroidInputManager _instance;
        private static StyleType _style;
        private AndroidInputManager()
        {
        }

        private void Awake()
        {
            InitDefault();
        }

        public static int KeyboardSize { get; private set; }

        private void InitDefault()
        {
            try
            {
                var localizator = Localizer.Instance;
                var strSend = localizator.Localize("common-sendButton");
#if UNITY_EDITOR
#elif !UNITY_ANDROID
    return;
#else
            using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    using (var helper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                    {
                        SetButtonParams(AndroidInputButton.Ok, strSend, "AndroidInputSendOk", helper);
                        SetScreenClickCallback("AndroidInputSendScreenClick", helper);
						SetCloseKeyboardCallback("AndroidInputSendCloseClick", helper);
                        SetMaxLines(MaxLines, helper);
                        SetMaxLength(MaxLength, helper);
                        SetStyle(_style, helper);
                        SetOnSizeChangeCallback("OnSizeChange", helper);
                        SetReceiver(gameObject.name);
                    }
                }
            }
#endif
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
            }
        }

        public static void Open(IAndroidInputListener listener, string text, AndroidInputButton buttons,
            AndroidInputType inputType, StyleType style)
        {
            if (_instance == null)
            {
                _style = style;
                _instance = new GameObject(ManagerInstanceName).AddComponent<AndroidInputManager>();
            }

            Subscribe(listener);
            // Отображаем клавиатуру
#if UNITY_EDITOR
#elif !UNITY_ANDROID
    return;
#else
        using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                using (var helper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                {
                    helper.Call("Open", text, (int)buttons, (int)inputType);
                }
            }
        }
#endif
        }

        protected static void Subscribe(IAndroidInputListener listener)
        {
            _listener = listener;
        }

        protected static void Unsubscribe()
        {
            _listener = null;
        }

        public void SetButtonParams(AndroidInputButton button, string buttonString,
            string callbackMethodName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetButtonParams", (int)button, buttonString, callbackMethodName);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetButtonParams", (int)button, buttonString, callbackMethodName);
            }
        }

        public void SetScreenClickCallback(string callbackMethodName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetScreenClickCallback", callbackMethodName);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetScreenClickCallback", callbackMethodName);
            }
        }

        public void SetCloseKeyboardCallback(string callbackMethodName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetCloseKeyboardCallback", callbackMethodName);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetCloseKeyboardCallback", callbackMethodName);
            }
        }

        public void SetReceiver(string recieverGameObjectNames, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetReceiver", recieverGameObjectNames);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetReceiver", recieverGameObjectNames);
            }
        }

        public void SetMaxLines(int maxLines, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetMaxLines", maxLines);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetMaxLines", maxLines);
            }
        }

        public void SetMaxLength(int maxLenght, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetMaxLength", maxLenght);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetMaxLength", maxLenght);
            }
        }
        public void SetStyle(StyleType style, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetStyle", (int)style);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetStyle", (int)style);
            }
        }

        public void SetOnSizeChangeCallback(string callbackName, AndroidJavaObject helper = null)
        {
            if (helper == null)
            {
                using (var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    using (var activity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                    {
                        using (var javaHelper = activity.Call<AndroidJavaObject>("GetKeyboardHelper"))
                        {
                            javaHelper.Call("SetOnSizeChangeCallback", callbackName);
                        }
                    }
                }
            }
            else
            {
                helper.Call("SetOnSizeChangeCallback", callbackName);
            }
        }

        public void Send(AndroidInputButton button, string str)
        {
            if (_listener == null)
            {
                return;
            }
            _listener.OnRecieve(button, str);
            Unsubscribe();
        }

        public void AndroidInputSendOk(string str)
        {
            Send(AndroidInputButton.Ok, str);
        }

        public void AndroidInputSendCancel(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        public void AndroidInputSendCopy(string str)
        {
            Send(AndroidInputButton.Copy, str);
        }

        public void AndroidInputSendScreenClick(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        public void AndroidInputSendCloseClick(string str)
        {
            Send(AndroidInputButton.Cancel, str);
        }

        public void OnSizeChange(string positionStr)
        {
            int position;
            if (int.TryParse(positionStr, out position))
            {
                var keyboardSize = Screen.height - position;
                KeyboardSize = keyboardSize;
                if (_listener != null)
                {
                    _listener.OnKeyboardSizeChange(keyboardSize);
                }
            }
        }
    }
}
