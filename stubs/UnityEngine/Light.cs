// Stand-in for the Unity engine: Light. Nothing is lit here: a light is a behaviour that can be switched on and off.
namespace UnityEngine
{
    public class Light : Behaviour
    {
    }
}
