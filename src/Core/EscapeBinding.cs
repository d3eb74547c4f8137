/*
 * Input binding preset to the Escape key, created inactive.
 */
namespace Core
{
	using UnityEngine;

	public class EscapeBinding : InputBinding
	{
		public EscapeBinding()
		{
			this.Key = KeyCode.Escape;
			this.IsActive = false;
		}
	}
}
