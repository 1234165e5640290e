/*
 * Connects a PressHandler's events to view-model commands: RegisterPaths declares the four paths,
 * and Bind resolves each non-empty path into a delegate. OnAwake subscribes to the handler's
 * LongPressed, Clicked and Pressed events, and OnDestroyed removes those subscriptions. Pressed
 * carries a bool, so one handler event feeds both the press command and the release command.
 * Unbind clears every delegate, so events raised while unbound do nothing.
 */
using Assets.Core.Views.Base.Common.Bindings.Core;
using Assets.Mobile.Views.NGUI.Extensions.Buttons;
using System;
using UnityEngine;

namespace Assets.Mobile.Views.NGUI.Extensions.Bindings.UI
{
    [AddComponentMenu("Braredex/Bindings/On Long Press Binding")]
    public class OnLongPressBinding : BaseBinding
    {
        /// <summary>
        /// Source of the long-press, click and press events; with no handler assigned, OnAwake
        /// subscribes to nothing and no command ever fires.
        /// </summary>
        public PressHandler LongPressHandler;

        public BindingPath ClickPath;
        public BindingPath LongPressPath;
        public BindingPath PressPath;
        public BindingPath ReleasePath;

        /// <summary>
        /// Resolved by Bind from the matching path and cleared by Unbind; each stays null when its
        /// path is empty.
        /// </summary>
        protected Delegate LongPressCommand;
        protected Delegate ClickCommand;
        protected Delegate PressCommand;
        protected Delegate ReleaseCommand;

        protected override void RegisterPaths()
        {
            RegisterPath(ref ClickPath);
            RegisterPath(ref LongPressPath);
            RegisterPath(ref PressPath);
            RegisterPath(ref ReleasePath);
        }

        protected override void OnAwake()
        {
            // Unity's bool conversion treats an unassigned or destroyed handler as false.
            if (!LongPressHandler) return;

            LongPressHandler.LongPressed += DoLongPressAction;
            LongPressHandler.Clicked += DoClickAction;
            LongPressHandler.Pressed += DoPressAction;
        }

        protected override void OnDestroyed()
        {
            if (LongPressHandler != null)
            {
                LongPressHandler.LongPressed -= DoLongPressAction;
                LongPressHandler.Clicked -= DoClickAction;
                LongPressHandler.Pressed -= DoPressAction;
            }
        }

        protected override void Bind()
        {
            // An empty path leaves its command null, so that gesture is ignored rather than looked
            // up.
            if (!ClickPath.Empty)
            {
                ClickCommand = FindCommand(ClickPath);
            }

            if (!LongPressPath.Empty)
            {
                LongPressCommand = FindCommand(LongPressPath);
            }

            if (!PressPath.Empty)
            {
                PressCommand = FindCommand(PressPath);
            }

            if (!ReleasePath.Empty)
            {
                ReleaseCommand = FindCommand(ReleasePath);
            }
        }

        protected override void Unbind()
        {
            ClickCommand = null;
            LongPressCommand = null;
            PressCommand = null;
            ReleaseCommand = null;
        }

        public void DoLongPressAction()
        {
            if (LongPressCommand != null)
            {
                // DynamicInvoke is called with no arguments, so the bound command must take no
                // parameters or the call throws.
                LongPressCommand.DynamicInvoke();
            }
        }

        public void DoClickAction()
        {
            if (ClickCommand != null)
            {
                ClickCommand.DynamicInvoke();
            }
        }

        /// <summary>
        /// True runs PressCommand and false runs ReleaseCommand; for example, a touch down then up
        /// runs press and then release.
        /// </summary>
        private void DoPressAction(bool pressed)
        {
            if (pressed && PressCommand != null)
            {
                PressCommand.DynamicInvoke();
            }
            if (!pressed && ReleaseCommand != null)
            {
                ReleaseCommand.DynamicInvoke();
            }
        }
    }
}
