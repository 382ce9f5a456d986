using UnityEngine;

/// <summary>
/// Unity's input, touch device
/// </summary>
public class InputDeviceUnityTouch : MonoBehaviour
{
    /// <summary>
    /// Both Unity callbacks are empty, so this component raises no touch input.
    /// </summary>
    void Start () 
    { 
    }

    void Update () 
    { 
    }
}
