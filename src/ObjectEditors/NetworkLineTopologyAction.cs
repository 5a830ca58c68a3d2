/*
 * Pressing T toggles topology mode for a network object. MustExecute flips the button on each new
 * press and, while it is toggled on, lets Execute create the topology indicators once. After the
 * toggle goes off, the next check clears them. topologyMode records whether the indicators
 * currently exist.
 */
using AssemblyCSharp;
using UnityEngine;

namespace ObjectEditors
{
    public class NetworkLineTopologyAction : BaseEditorAction1<NetworkManagedObject>
    {
        private bool keyPressedOld = false;
        private bool topologyMode = false;

        public override string Text { get { return "Topology (T)"; } }
        public override bool UseButtonToggle { get { return true; } }
        protected override bool MustExecute
        {
            get
            {
                // The key state is compared with the previous check, so holding T toggles once
                // rather than on every frame.
                var keyPressed = Input.GetKey(KeyCode.T);

                if (keyPressedOld != keyPressed)
                {
                    keyPressedOld = keyPressed;
                    if (keyPressed)
                    {
                        ButtonToggled = !ButtonToggled;
                    }
                }

                if (ButtonToggled)
                {
                    return true;
                }

                // Runs on the first check after the toggle turns off, whether it was switched off
                // by the key or by the button.
                if (topologyMode)
                {
                    topologyMode = false;
                    Input1.topology.ClearIndicators();
                }

                return false;
            }
        }
        protected override void Execute()
        {
            // The flag keeps the indicators from being created again on every frame while the
            // toggle stays on.
            if (!topologyMode)
            {
                topologyMode = true;
                Input1.topology.CreateIndicators();
            }
        }
    }
}
