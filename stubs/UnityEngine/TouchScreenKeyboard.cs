// Stand-in for the Unity engine: TouchScreenKeyboard (its text is set by the host).
namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        NumberPad
    }

    public class TouchScreenKeyboard
    {
        // The keyboard opened last (null before any), for the host to type into.
        public static TouchScreenKeyboard current { get; private set; }

        public string text;
        public bool active;

        /// <summary>
        /// keyboardType is ignored here, while Unity uses it to pick the keyboard layout.
        /// </summary>
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType)
        {
            current = new TouchScreenKeyboard { text = text ?? "", active = true };
            return current;
        }
    }
}
