using RaceControls;
using UnityEngine;
using Xunit;

public class ControlsTests : GameTest
{
    // A touch control with one pedal, wired as the steering schemes wire theirs.
    private class OnePedalControl : TouchControl
    {
        public readonly Pedal Pedal = new Pedal("Brake", new Rect(0f, 0f, 640f, 576f));

        public OnePedalControl() : base("Test", "T") { }

        protected override void OnTouchActive(Touch touch) { Pedal.OnTouchActive(touch); }

        protected override void OnTouchEnded(int fingerId) { Pedal.OnTouchEnded(fingerId); }
    }

    private static void Touch(TouchControl control, params Touch[] touches)
    {
        Input.touches = touches;
        FrameLoop.RunFrame();
        control.Update();
    }

    private static Touch Finger(int id, float x, float y, TouchPhase phase)
    {
        return new Touch { fingerId = id, position = new Vector2(x, y), phase = phase };
    }

    [Fact]
    public void APedalIsHeldByTheFingerThatTouchedItsAreaUntilThatFingerLifts()
    {
        ControlNode.EnsureRoot();
        OnePedalControl control = new OnePedalControl();

        Touch(control, Finger(1, 900f, 100f, TouchPhase.Began));
        Touch(control, Finger(1, 100f, 100f, TouchPhase.Moved));
        Assert.False(control.Pedal.IsPressed());

        Touch(control, Finger(1, 900f, 100f, TouchPhase.Moved), Finger(2, 320f, 144f, TouchPhase.Began));
        Assert.True(control.Pedal.IsPressed());
        Assert.Equal(new Vector2(0.25f, 0.2f), control.Pedal.Position);

        Touch(control, Finger(1, 900f, 100f, TouchPhase.Ended), Finger(2, 960f, 360f, TouchPhase.Moved));
        Assert.True(control.Pedal.IsPressed());
        Assert.Equal(new Vector2(0.75f, 0.5f), control.Pedal.Position);

        Touch(control, Finger(2, 960f, 360f, TouchPhase.Canceled));
        Assert.False(control.Pedal.IsPressed());
    }
}
