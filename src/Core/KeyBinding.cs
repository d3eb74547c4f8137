/*
 * Input binding for a caller-given key, starting out inactive.
 */
namespace Core
{
	using UnityEngine;

	public class KeyBinding : InputBinding
	{
		public KeyBinding(KeyCode key)
		{
			this.Key = key;
			this.IsActive = false;
		}
	}
}
