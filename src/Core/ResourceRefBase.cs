/*
 * Untyped base that holds only a resource reference's name.
 */
namespace Core
{
	using UnityEngine;

	public class ResourceRefBase
	{
		public string Name;

		public ResourceRefBase()
		{
		}
	}
}
