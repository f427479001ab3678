/*
 * Extends the TextMesh Pro input field so that it tracks whether the on-screen touch keyboard was
 * closed with Done. The keyboard status is read each LateUpdate before the base class runs its own
 * LateUpdate.
 */
using UnityEngine;

namespace Pegasus.UX
{
    public class InputField : TMPro.TMP_InputField
    {

        /// <summary>
        /// Only the Done status sets this to true. Visible, Canceled and LostFocus clear it, and
        /// any other status leaves it as it was.
        /// </summary>
        public bool wasSubmitted { get; private set; }

        protected override void LateUpdate()
        {
            // m_Keyboard is the base field's touch-screen keyboard. While it is null, the flag
            // keeps its previous value.
            if (m_Keyboard != null)
            {
                switch (m_Keyboard.status)
                {
                    case TouchScreenKeyboard.Status.Visible:
                        {
                            wasSubmitted = false;                            
                            break;
                        }
                    case TouchScreenKeyboard.Status.Done:
                        {
                            wasSubmitted = true;                            
                            break;
                        }
                    case TouchScreenKeyboard.Status.Canceled:
                        {
                            wasSubmitted = false;
                            break;
                        }
                    case TouchScreenKeyboard.Status.LostFocus:
                        {
                            wasSubmitted = false;
                            break;
                        }
                }              
            }

            // The base LateUpdate runs after the flag update, so the flag is set from the status
            // before the base class handles it in this frame.
            base.LateUpdate();
        }


    }

}
