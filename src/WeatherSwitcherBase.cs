using Magic.Game.Common.User;
using UnityEngine;

/// <summary>
/// Switches the track scene to a weather: of its children named after the weathers (SUN, SNOW, ICE) only the chosen one stays active.
/// </summary>
public class WeatherSwitcherBase : MonoBehaviour
{
	public void A(Weather weather, ModeGameRace.GameQuality? quality, bool immediate)
	{
		foreach (Transform child in base.transform)
		{
			// Children whose names are not Weather values keep their current active state.
			if (System.Enum.IsDefined(typeof(Weather), child.name))
			{
				child.gameObject.SetActive(child.name == weather.ToString());
			}
		}
	}
}
