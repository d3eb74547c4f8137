/*
 * Platform answers for a standalone build: not handheld, no platform asset loading or bundle
 * names, and the unsupported-path reporters raise an assertion failure. It also lists texture
 * format names, reads a cached texture format, and through TimeKeeper turns Unity's realtime clock
 * into DateTime stamps.
 */
namespace App.Serialization
{
	using Core;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using UnityEngine;

	public class PlatformSupport
	{
		private static bool formatCached;
		private static string cachedFormatName;
		private static int cachedFormatLevel = -1;
		public static bool IsHandheld()
		{
			return false;
		}

		public static bool IsStandalone()
		{
			return true;
		}

		public static UnityEngine.Object LoadPlatformAsset( string path )
		{
			return null;
		}

		public static string[] GetBundleNames()
		{
			return null;
		}

		public static void ReportUnsupportedPaths( IEnumerable<string> paths )
		{
			Globals.AssertFail( "Platform not supported" );
		}

		public static void ReportUnsupported()
		{
			Globals.AssertFail( "Platform not supported" );
		}

		public static void DeleteDirectory( string path, bool recursive )
		{
			Directory.Delete( path, recursive );
		}

		public static void Vibrate()
		{
			Handheld.Vibrate();
		}

		public static string[] GetTextureFormatNames()
		{
			return new string[]
			{
			"Generic",
			"DXT",
			"PVRTC",
			"ATC",
			"ETC",
			"ETC2",
			"ASTC"
			};
		}

		public static bool TryGetCachedFormat( out string formatName, out int formatLevel )
		{
			formatName = PlatformSupport.cachedFormatName;
			formatLevel = PlatformSupport.cachedFormatLevel;
			bool result = false;
			// True only when a non-empty name is cached; from the initial state the call returns
			// false with level -1.
			if ( !string.IsNullOrEmpty( formatName ) )
			{
				result = true;
			}
			if ( !PlatformSupport.formatCached )
			{
				PlatformSupport.formatCached = true;
				PlatformSupport.cachedFormatName = formatName;
				PlatformSupport.cachedFormatLevel = formatLevel;
			}
			return result;
		}

		public class TimeKeeper
		{
			private static DateTime startTime;

			public static float RealtimeSeconds()
			{
				return Time.realtimeSinceStartup;
			}

			public static void StartTimer()
			{
				PlatformSupport.TimeKeeper.startTime = DateTime.Now;
			}

			public static DateTime GetElapsedTimeStamp()
			{
				// Adds the seconds since application startup, not since StartTimer, to the time
				// StartTimer recorded; before StartTimer the base is DateTime's default value.
				return PlatformSupport.TimeKeeper.startTime.AddSeconds( ( double ) PlatformSupport.TimeKeeper.RealtimeSeconds() );
			}
		}
	}
}
