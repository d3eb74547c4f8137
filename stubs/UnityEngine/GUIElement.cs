// Stand-in for the Unity engine: GUIElement, the base of the legacy screen-space GUITexture and GUIText.
// Nothing is drawn; the element keeps the values the game sets.
namespace UnityEngine
{
    public class GUIElement : Behaviour
    {
    }
}
