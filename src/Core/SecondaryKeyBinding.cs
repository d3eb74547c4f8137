/*
 * Secondary binding for a caller-given key, starting out inactive.
 */
namespace Core
{
	using UnityEngine;

	public class SecondaryKeyBinding : InputBinding
	{
		public SecondaryKeyBinding(KeyCode key)
		{
			this.Key = key;
			this.IsActive = false;
		}
	}
}
