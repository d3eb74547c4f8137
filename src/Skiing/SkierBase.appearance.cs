using Appearances;
using CustomAvatar;

namespace Skiing
{
	public abstract partial class SkierBase
	{
		/// <summary>Dresses the skier model as the run's appearance says.</summary>
		private void J()
		{
			AvatarCustomizer customizer = SkierModel.GetComponentInChildren<AvatarCustomizer>();
			if (customizer != null)
			{
				// Does nothing without an AvatarCustomizer. A ResultDetails that is not an
				// AvatarAppearance is passed as null.
				customizer.ApplyAppearance(RaceSource.ResultDetails as AvatarAppearance);
			}
		}
	}
}
