/// <summary>
/// Whether a track is raced alone or side by side (parallel).
/// </summary>
public enum TrackType
{
	NORMAL,
	PARALLEL
}
