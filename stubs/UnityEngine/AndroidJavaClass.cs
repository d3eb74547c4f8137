// Stand-in for the Unity engine: AndroidJavaClass, a Java class of the device's native side. There is no Java VM
// here: a static field reads as the default value.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }

        public FieldType GetStatic<FieldType>(string fieldName)
        {
            return default(FieldType);
        }
    }
}
