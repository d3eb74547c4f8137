/*
 * Event recording a jump flag and a distance.
 */
namespace RaceControls {

public class EventJump : EventBase {

	public bool isJumping;
	public float distance;

	public EventJump(bool isJumping, float distance) {
		this.isJumping = isJumping;
		this.distance = distance;
	}
}
}
