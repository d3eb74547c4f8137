/*
 * Static wrapper over Unity's Input class that adds two timed overrides. StartHold opens a window,
 * timed with Globals.RealtimeSinceStartup, in which AnyKey and AnyKeyDown report true whatever is
 * pressed; the first query after the window ends clears it. RecordPress stores a key and frame so
 * that IsKeyReleasedOnce can report that key as released for a few frames without a real key-up.
 * The key lists group navigation, confirm and cancel keys for callers such as CanAcceptAnyKey.
 */
namespace App.Serialization
{
	using Core;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

	public class InputHelper
	{
		/// <summary>
		/// -1 means no hold is active; StartHold sets it, and AnyKey or AnyKeyDown reset it once
		/// the window has passed.
		/// </summary>
		private static float holdStartTime = -1f;
		private static float holdDuration;
		private static int pressFrame = -1;
		private static KeyCode pressedKey;
		private static bool pressConsumed;
		public static List<KeyCode> navigationKeys = new List<KeyCode>
		{
			KeyCode.UpArrow,
			KeyCode.DownArrow,
			KeyCode.LeftArrow,
			KeyCode.RightArrow,
			KeyCode.Tab
		};
		public static List<KeyCode> confirmKeys = new List<KeyCode>
		{
			KeyCode.KeypadEnter,
			KeyCode.Return
		};
		public static List<KeyCode> cancelKeys = new List<KeyCode>
		{
			KeyCode.KeypadEnter,
			KeyCode.Return,
			KeyCode.Escape
		};

		public static Vector3 Acceleration()
		{
			return Input.acceleration;
		}

		public static int AccelerationEventCount()
		{
			return Input.accelerationEventCount;
		}

		public static bool AnyKey()
		{
			if ( holdStartTime == -1f )
			{
				return Input.anyKey;
			}
			float num = Globals.RealtimeSinceStartup();
			// Example: StartHold(2) at time 10 keeps this returning true up to time 12; the first
			// call after 12 clears the hold and falls back to Input.anyKey.
			if ( holdStartTime + holdDuration < num )
			{
				holdStartTime = -1f;
				holdDuration = 0f;
				return Input.anyKey;
			}
			return true;
		}

		public static bool AnyKeyDown()
		{
			if ( holdStartTime == -1f )
			{
				return Input.anyKeyDown;
			}
			float num = Globals.RealtimeSinceStartup();
			if ( holdStartTime + holdDuration < num )
			{
				holdStartTime = -1f;
				holdDuration = 0f;
				return Input.anyKeyDown;
			}
			return true;
		}

		public static DeviceOrientation Orientation()
		{
			return Input.deviceOrientation;
		}

		public static string InputString()
		{
			return Input.inputString;
		}

		public static Vector3 MousePosition()
		{
			return Input.mousePosition;
		}

		public static bool IsButtonHeld( string buttonName )
		{
			return Input.GetButton( buttonName );
		}

		public static bool IsButtonDown( string buttonName )
		{
			return Input.GetButtonDown( buttonName );
		}

		public static bool IsButtonUp( string buttonName )
		{
			return Input.GetButtonUp( buttonName );
		}

		public static string[] GetJoystickNames()
		{
			return Input.GetJoystickNames();
		}

		public static bool IsKeyHeldByName( string keyName )
		{
			return Input.GetKey( keyName );
		}

		public static bool IsKeyHeld( KeyCode key )
		{
			return Input.GetKey( key );
		}

		public static bool IsKeyPressedByName( string keyName )
		{
			return Input.GetKeyDown( keyName );
		}

		public static bool IsKeyPressed( KeyCode key )
		{
			return Input.GetKeyDown( key );
		}

		public static bool IsKeyReleasedByName( string keyName )
		{
			return Input.GetKeyUp( keyName );
		}

		public static bool IsKeyReleasedOnce( KeyCode key )
		{
			bool result = false;
			if ( InputHelper.pressFrame == -1 )
			{
				result = Input.GetKeyUp( key );
			}
			else
			{
				int frameCount = Time.frameCount;
				// The recorded press expires once it has been reported and a later frame has
				// begun, or after more than five frames in any case. Example: RecordPress on frame
				// 100 is reported through frame 105 if never queried, and is cleared on frame 106.
				if ( ( InputHelper.pressFrame != frameCount && InputHelper.pressConsumed ) || InputHelper.pressFrame + 5 < frameCount )
				{
					InputHelper.pressFrame = -1;
					InputHelper.pressedKey = KeyCode.None;
					InputHelper.pressConsumed = false;
					result = Input.GetKeyUp( key );
				}
				else if ( key == InputHelper.pressedKey )
				{
					// Marks the press as reported; repeat calls in the same frame still return
					// true, while any other key inside the window gets false without consulting
					// Input.
					InputHelper.pressConsumed = true;
					result = true;
				}
			}
			return result;
		}

		public static bool IsMouseButtonHeld( int button )
		{
			return Input.GetMouseButton( button );
		}

		public static bool IsMouseButtonDown( int button )
		{
			return Input.GetMouseButtonDown( button );
		}

		public static bool IsMouseButtonUp( int button )
		{
			return Input.GetMouseButtonUp( button );
		}

		public static bool CanAcceptAnyKey()
		{
			// Returns false while any navigation or confirm key is held, so an arrow, Tab or Enter
			// press is not taken as the any-key response; otherwise defers to AnyKey, which
			// includes the hold override.
			if ( InputHelper.navigationKeys.Any( key => InputHelper.IsKeyHeld( key ) ) )
			{
				return false;
			}
			if ( InputHelper.confirmKeys.Any( key => InputHelper.IsKeyHeld( key ) ) )
			{
				return false;
			}
			return InputHelper.AnyKey();
		}

		public static void StartHold( float duration )
		{
			InputHelper.holdStartTime = Globals.RealtimeSinceStartup();
			InputHelper.holdDuration = duration;
		}

		public static void RecordPress( KeyCode key )
		{
			InputHelper.pressFrame = Time.frameCount;
			InputHelper.pressedKey = key;
		}
	}
}
