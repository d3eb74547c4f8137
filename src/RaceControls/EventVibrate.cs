/*
 * Event with no data of its own, identified only by its type.
 */
namespace RaceControls {

public class EventVibrate : EventBase {

}
}
