// A plain stand-in for the Unity Input System package (not the real one): the host types keys and sets the control scheme.
using System;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        static Keyboard() => Engine.OnReset(() => current.onTextInput = null);
        public event Action<char> onTextInput;
        // The stand-in's own: the host types a character, as the device would deliver it.
        public void Type(char c) => onTextInput?.Invoke(c);
    }

    public class PlayerInput : MonoBehaviour
    {
        public string currentControlScheme { get; set; }
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public class TouchSimulation : MonoBehaviour
    {
        // No touch screen here: simulated touches are switched on and off and change nothing.
        public static void Enable() { }
        public static void Disable() { }
    }
}
