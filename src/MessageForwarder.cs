/*
 * Relays an AppVisibilityChanged message as SetAppVisibility to this GameObject's components.
 */
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class MessageForwarder : MonoBehaviour {
    void AppVisibilityChanged(string visibility)
    {
        SendMessage("SetAppVisibility", visibility);
    }
}
