/*
 * Loads the build info from a fixed path once and caches it. A failed load reports an error and
 * returns null without caching, so the next call retries. Saving does not update the cache.
 */
using Core;

namespace Scheduling
{
    public class VersionInfo
    {
		public VersionInfo()
		{

		}

		public static XmlBuildInfo LoadVersionInfo()
		{
			if(_buildInfo != null)
				return _buildInfo;

			_buildInfo = XmlTools.LoadXml<XmlBuildInfo> (s_path, true);
			if (_buildInfo == null) 
			{
				Globals.ReportError("VersionInfo.ReadVersion failed", null);
				return null;
			}

            return _buildInfo;
		}

		public static string SaveVersionInfo(XmlBuildInfo info)
		{
			XmlTools.SaveXml (s_path, info);
			return s_path;
		}

		const string s_path = "Assets/Resources/__VERSION__.txt";
		static XmlBuildInfo _buildInfo;
    }
}
