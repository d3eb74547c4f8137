/*
 * Empty common base type for the race control event classes.
 */
namespace RaceControls {

public class EventBase {

}
}
