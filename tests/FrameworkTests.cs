/*
 * Runs xUnit facts against the control-node tree and a few of its helpers: sibling ordering and
 * links, event propagation, state replacement, modal disabling, escape handling, callback
 * scheduling, a one-shot delay timer, file storage and an XML builder. Each fact ensures the root
 * and the states it needs, wires them under the root, and drives frames through FrameLoop before
 * asserting. The LoggingState subclasses record lifecycle and event calls in order, so assertions
 * can compare exact call sequences.
 */
using System.Collections.Generic;
using System.Linq;
using App.Serialization;
using ColorPicking;
using Core;
using Markup;
using Scheduling;
using UnityEngine;
using Xunit;

public class FrameworkTests : GameTest
{
    /// <summary>
    /// Appends to Log on each activation, deactivation, event and escape, in call order; activation
    /// logs after the base call and deactivation before it.
    /// </summary>
    public abstract class LoggingState : State
    {
        public List<string> Log = new List<string>();
        public bool ConsumeEvents;
        public override void OnActivate() { base.OnActivate(); Log.Add("activate"); }
        public override void OnDeactivate() { Log.Add("deactivate"); base.OnDeactivate(); }
        /// <summary>
        /// consumed stays true if the base already set it, because ConsumeEvents can only add
        /// consumption, never clear it.
        /// </summary>
        public override void OnEvent(object msg, ref bool consumed) { base.OnEvent(msg, ref consumed); Log.Add("event " + msg); consumed = consumed || ConsumeEvents; }
        /// <summary>
        /// Escape is always consumed here, so it stops at the first logging state that receives it.
        /// </summary>
        public override void OnEscapeEvent(ref bool consumed) { Log.Add("escape"); consumed = true; }
    }

    /// <summary>
    /// Three empty subclasses give EnsureRoot three distinct types, so each test gets separate
    /// nodes to place.
    /// </summary>
    public class NodeA : LoggingState
    {
    }

    public class NodeB : LoggingState
    {
    }

    public class NodeC : LoggingState
    {
    }

    [Fact]
    public void ChildrenKeepTheirInsertOrderAndLinks()
    {
        ControlNode.EnsureRoot();
        NodeA a = State.EnsureRoot<NodeA>();
        NodeB b = State.EnsureRoot<NodeB>();
        NodeC c = State.EnsureRoot<NodeC>();

        // Trace of the three inserts: [a], then [c, a] after inserting at index 0, then [c, b, a]
        // with b placed ahead of a.
        ControlNode.GetRoot().AddChild(a);
        ControlNode.GetRoot().InsertChild(c, 0);
        ControlNode.GetRoot().InsertChildBefore(b, a);

        Assert.Equal(new ControlNode[] { c, b, a }, ControlNode.GetRoot().ChildList.ToArray());
        Assert.Same(b, c.Successor);
        Assert.Same(b, a.Predecessor);
        Assert.True(b.IsActive());
        Assert.Equal(new[] { "activate" }, b.Log);

        // Removing b must both relink c directly to a and deactivate b, as the next asserts check.
        ControlNode.GetRoot().RemoveChild(b);

        Assert.Equal(new ControlNode[] { c, a }, ControlNode.GetRoot().ChildList.ToArray());
        Assert.Same(a, c.Successor);
        Assert.False(b.IsActive());
        Assert.Equal(new[] { "activate", "deactivate" }, b.Log);
    }

    [Fact]
    public void EventsGoUpFromTheLastChildOrDownFromTheFirstUntilOneConsumesThem()
    {
        ControlNode.EnsureRoot();
        NodeA a = State.EnsureRoot<NodeA>();
        NodeB b = State.EnsureRoot<NodeB>();
        ControlNode.GetRoot().AddChild(a);
        ControlNode.GetRoot().AddChild(b);
        FrameLoop.RunFrame();

        // With true the event starts at the last child b and goes toward a; neither consumes it,
        // so both log "up". With false it starts at the first child a, which now consumes, so b
        // never logs "down".
        ControlNode.RaiseEventFromRoot("up", true);
        a.ConsumeEvents = true;
        ControlNode.GetRoot().RaiseEvent("down", false);

        Assert.Equal(new[] { "activate", "event up", "event down" }, a.Log);
        Assert.Equal(new[] { "activate", "event up" }, b.Log);
    }

    [Fact]
    public void ChangingStateReplacesItInItsParent()
    {
        ControlNode.EnsureRoot();
        NodeA a = State.EnsureRoot<NodeA>();
        NodeB b = State.EnsureRoot<NodeB>();
        ControlNode.GetRoot().AddChild(a);

        // The asserts expect b to take a's place under the root, a to be deactivated and detached,
        // and a to be kept as b's PreviousState.
        a.ChangeToState(b);

        Assert.Equal(new ControlNode[] { b }, ControlNode.GetRoot().ChildList.ToArray());
        Assert.Same(a, b.PreviousState);
        Assert.Equal(new[] { "activate", "deactivate" }, a.Log);
        Assert.Null(a.Parent);
    }

    [Fact]
    public void AModalStateDisablesTheStatesBeforeIt()
    {
        ControlNode.EnsureRoot();
        NodeA a = State.EnsureRoot<NodeA>();
        NodeB b = State.EnsureRoot<NodeB>();
        b.IsModal = true;
        ControlNode.GetRoot().AddChild(a);
        ControlNode.GetRoot().AddChild(b);

        // The flags are read only after a frame has run; a, added before the modal b, is expected
        // disabled, b is not, and clearing IsModal re-enables a at the next frame.
        FrameLoop.RunFrame();

        Assert.True(a.IsDisabledByModalState);
        Assert.False(b.IsDisabledByModalState);

        b.IsModal = false;
        FrameLoop.RunFrame();

        Assert.False(a.IsDisabledByModalState);
    }

    [Fact]
    public void TheEscapeKeyReachesTheActiveStateAsAnEscapeBinding()
    {
        ControlNode.EnsureRoot();
        NodeA a = State.EnsureRoot<NodeA>();
        ControlNode.GetRoot().AddChild(a);
        FrameLoop.RunFrame();

        // The key is held for one frame and released on the next; the test expects it to arrive as
        // OnEscapeEvent, which logs "escape".
        Input.SetKey(KeyCode.Escape, true);
        FrameLoop.RunFrame();
        Input.SetKey(KeyCode.Escape, false);
        FrameLoop.RunFrame();

        Assert.Contains("escape", a.Log);
    }

    [Fact]
    public void SchedulerRunsCallbacksWhenTheirFrameOrTimeComesAndCanDropThem()
    {
        ControlNode.EnsureRoot();
        List<string> fired = new List<string>();
        CallbackScheduler timer = ControlNode.GetRoot().Timer;
        // The two-frame callback must stay silent after one frame and fire on the second.
        timer.ScheduleAfterFrames(() => fired.Add("frames"), 2);
        timer.ScheduleAfterSeconds(() => fired.Add("seconds"), 0.1);
        System.Action dropped = () => fired.Add("dropped");
        timer.ScheduleAfterFrames(dropped, 1);
        // After ScheduleOnBoth is called with the same delegate, the test expects "dropped" never
        // to fire, by frames or by time.
        timer.ScheduleOnBoth(dropped);

        FrameLoop.RunFrame();
        Assert.Empty(fired);
        FrameLoop.RunFrame();
        Assert.Equal(new[] { "frames" }, fired);
        // Six more frames suffice for the 0.1 s callback, after which nothing remains scheduled.
        FrameLoop.Run(6);
        Assert.Equal(new[] { "frames", "seconds" }, fired);
        Assert.True(timer.IsEmpty());
    }

    [Fact]
    public void DelayTimerFiresOnceWhenItsTimeRunsOutAndStopCanSkipTheCallback()
    {
        int fired = 0;
        DelayTimer timer = new DelayTimer(1f, () => fired++);

        // Update returns false while not started. After Start, 0.6 + 0.6 = 1.2 passes the 1 s
        // delay, so the second Update fires and returns true once, then the timer stops.
        Assert.False(timer.Update(5f));
        timer.Start();
        Assert.False(timer.Update(0.6f));
        Assert.True(timer.Update(0.6f));
        Assert.False(timer.IsRunning);
        Assert.False(timer.Update(1f));
        Assert.Equal(1, fired);

        timer.Start();
        // Stop(false) halts without the callback; plain Stop runs it, bringing fired to 2.
        timer.Stop(false);
        Assert.Equal(1, fired);
        timer.Stop();
        Assert.Equal(2, fired);
    }

    [Fact]
    public void SecureStorageKeepsStringsAndContractsEncryptedOnDisk()
    {
        FileStorage storage = new FileStorage();
        storage.SaveString("nick", "Anna");
        StringAttributes attributes = new StringAttributes();
        attributes.Add("language", "de");
        storage.Save("attributes", attributes);

        Assert.Equal("Anna", storage.LoadString("nick"));
        // The raw file under DataFolder must not contain the saved text, although LoadString
        // returns it.
        Assert.DoesNotContain("Anna", System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder, "nick")));
        Assert.Equal("de", storage.Load<StringAttributes>("attributes").attributes.Single().Value);
        // A key that was never saved loads as null.
        Assert.Null(storage.Load<StringAttributes>("missing"));
    }

    [Fact]
    public void XmlBuilderWritesNestedElementsAndReturnsToTheParent()
    {
        // Start opens an element that later AddElement calls nest inside until EndElement returns
        // to its parent. true is written as True and the int as 3. ToXml still closes profile,
        // which was left open.
        string xml = new XmlBuilder().SetEncoding("utf-8")
            .Start("profile").AddElement("name", "Anna").AddElement("runs", 3).Start("options").AddElement("tilt", true).EndElement()
            .AddElement("id", "x").ToXml();

        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><profile><name>Anna</name><runs>3</runs><options><tilt>True</tilt></options><id>x</id></profile>", xml);
    }
}
