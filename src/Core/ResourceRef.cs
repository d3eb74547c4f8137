/*
 * Named resource reference; the type parameter stores no data.
 */
namespace Core
{
	using UnityEngine;

	public class ResourceRef<T> : ResourceRefBase
	{
		public ResourceRef( string name )
		{
			this.Name = name;
		}
	}
}
