using Magic.Game.Common.User;

public partial class MagicGame
{
	/// <summary>Finds the user's volume setting of one sound group (a predicate over the user config's SoundVolumes).</summary>
	public class SoundIdMatcher
	{
		public string SoundId;

		public bool MatchesUserSoundId(SoundGroupPair pair)
		{
			// Exact, case-sensitive comparison; a null SoundId matches only pairs whose Id is also
			// null.
			return pair.Id == this.SoundId;
		}
	}
}
