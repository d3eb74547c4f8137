/*
 * Event holding a checkpoint number, a time and whether it is a pre-checkpoint.
 */
namespace RaceControls {

public class EventCheckPoint : EventBase {

  public int number;
  public bool isPreCheckPoint;
  public int time;

  /// <param name="number">number of the checkpoint</param>
  public EventCheckPoint(int number, int time, bool isPreCheckPoint) {
    this.number = number;
    this.time = time;
    this.isPreCheckPoint = isPreCheckPoint;
  }
}
}
