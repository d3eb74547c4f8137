/*
 * Event carrying a bonus time amount, zero unless set.
 */
namespace RaceControls {

public class EventAddBonusTime : EventBase {

  public float bonusTime = 0;

  public EventAddBonusTime() {

  }
}
}
