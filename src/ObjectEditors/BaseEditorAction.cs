/*
 * Ties an editor action to an optional UI button and decides when the action runs. Attaching a
 * button labels it, enables it from CanExecute and routes its clicks here, while detaching unhooks
 * the click handler. The generic subclasses store up to three inputs and then fall through to the
 * base TryExecute, so the abstract members can read them.
 */
using System;
using UnityEngine;

namespace ObjectEditors
{
    public abstract class BaseEditorAction : IEditorAction
    {
        public abstract string Text { get; }
        protected abstract bool MustExecute { get; }
        protected abstract void Execute();

        private UIButton button;
        private EventDelegate buttonDelegate;
        private bool buttonToggled = false;
        /// <summary>
        /// ButtonToggled compares the button colour against kToggleColor, so these colours also
        /// define what counts as toggled on.
        /// </summary>
        private Color kToggleColor = Color.green;
        private Color kToggleOffColor = Color.yellow;

        public UIButton Button
        {
            get { return button; }
            set
            {
                // Isn't there another way to prevent assiging the same object again?
                if (value != button)
                {
                    if (value != null)
                    {
                        button = value;
                        button.gameObject.SetActive(true);
                        button.name = "Action-" + Text;
                        // This needs at least one UILabel child, inactive ones included, or the
                        // indexing throws.
                        button.GetComponentsInChildren<UILabel>(true)[0].text = Text;
                        button.isEnabled = CanExecute;
                        buttonDelegate = new EventDelegate(ButtonClick);
                        button.onClick.Add(buttonDelegate);
                        if (UseButtonToggle)
                        {
                            // This carries over a toggle state that was set while no button was
                            // attached.
                            button.defaultColor = buttonToggled ? kToggleColor : kToggleOffColor;
                        }
                    }
                    else
                    {
                        // Detaching a toggled-on action first switches it off and then gives it
                        // one more TryExecute run.
                        if (UseButtonToggle && ButtonToggled)
                        {
                            ButtonToggled = false;
                            TryExecute();
                        }
                        if (button != null && buttonDelegate != null)
                        {
                            button.onClick.Remove(buttonDelegate);
                        }
                        button = null;
                    }
                }
            }
        }
		public virtual bool UseButtonToggle {
			get {
				return false;
			}
		}
        public bool ButtonToggled
        {
            get
            {
                // While a button is attached, the toggle state lives only in its colour and the
                // field is ignored.
                if (button != null) return button.defaultColor == kToggleColor;
                else return buttonToggled;
            }
            set
            {
                if (button != null)
                {
                    button.defaultColor = value ? kToggleColor : kToggleOffColor;
                }
                else buttonToggled = value;
            }
        }

        private void ButtonClick()
        {
            // In toggle mode a click only flips the state, and running is left to TryExecute.
            // Otherwise a click runs Execute whenever CanExecute holds, without checking
            // MustExecute.
            if (UseButtonToggle)
            {
                ButtonToggled = !ButtonToggled;
            }
            else if (CanExecute)
            {
                Execute();
            }
        }

        public virtual bool TryExecute()
        {
            bool canExecute = CanExecute;
            // The button's enabled state is refreshed on every try, even when nothing runs. For
            // example, CanExecute true and MustExecute false returns false but leaves the button
            // enabled.
            if (button != null) button.isEnabled = canExecute;
            if (canExecute && MustExecute)
            {
                Execute();
                return true;
            }
            else return false;
        }

        protected virtual bool CanExecute
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Compared to the BaseEditorAction, this class adds an input that is stored before the action is tried.
    /// It has been pointed out that this approach is very similar to the event pattern, which would perhaps be a better choice
    /// at creating a generic architecture for actions.
    /// </summary>
    public abstract class BaseEditorAction1<ActionInput1> : BaseEditorAction
    {
        public bool TryExecute(ActionInput1 input1)
        {
            // The input is stored before the base call so the abstract members can read it, and it
            // stays set afterwards.
            Input1 = input1;
            return base.TryExecute();
        }
        protected ActionInput1 Input1 { get; private set; }
    }

    public abstract class BaseEditorAction2<ActionInput1, ActionInput2> : BaseEditorAction1<ActionInput1>
    {
        public bool TryExecute(ActionInput1 input1, ActionInput2 input2)
        {
            // Each level stores its own input and then delegates down, so a three-input call sets
            // Input3, Input2 and then Input1 before the base check.
            Input2 = input2;
            return TryExecute(input1);
        }
        protected ActionInput2 Input2 { get; private set; }
    }

    public abstract class BaseEditorAction3<ActionInput1, ActionInput2, ActionInput3> : BaseEditorAction2<ActionInput1, ActionInput2>
    {
        public bool TryExecute(ActionInput1 input1, ActionInput2 input2, ActionInput3 input3)
        {
            Input3 = input3;
            return TryExecute(input1, input2);
        }
        protected ActionInput3 Input3 { get; private set; }
    }
}
