/*
 * Base pairing of a Unity key code with an active flag.
 */
namespace Core
{
	using UnityEngine;

	public class InputBinding
	{
		public bool IsActive;
		public KeyCode Key;

		public InputBinding()
		{
		}
	}
}
