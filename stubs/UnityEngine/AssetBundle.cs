// Stand-in for the Unity engine: asset bundles, their downloads and the download cache. Nothing is
// downloaded here: a download ends at once with an error and no bundle, and nothing is cached.
namespace UnityEngine
{
    public class AssetBundle : Object
    {
        public Object Load(string name)
        {
            return null;
        }

        public bool Contains(string name)
        {
            return false;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class WWW
    {
        public WWW(string url)
        {
            this.url = url;
            error = "no network in the Unity stand-in";
        }

        public static string EscapeURL(string s)
        {
            return System.Net.WebUtility.UrlEncode(s);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            return new WWW(url);
        }

        public string url { get; private set; }

        public string error { get; private set; }

        public bool isDone { get { return true; } }

        public float progress { get { return 1f; } }

        public AssetBundle assetBundle { get { return null; } }

        public Texture2D texture { get { return null; } }
    }

    public static class Caching
    {
        public static bool MarkAsUsed(string url, int version)
        {
            return false;
        }
    }
}
