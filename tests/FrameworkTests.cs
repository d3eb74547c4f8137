using System.Collections.Generic;
using ColorPicking;
using Markup;
using Xunit;

public class FrameworkTests
{
    [Fact]
    public void DelayTimerFiresOnceWhenItsTimeRunsOutAndStopCanSkipTheCallback()
    {
        int fired = 0;
        DelayTimer timer = new DelayTimer(1f, () => fired++);

        Assert.False(timer.Update(5f));
        timer.Start();
        Assert.False(timer.Update(0.6f));
        Assert.True(timer.Update(0.6f));
        Assert.False(timer.IsRunning);
        Assert.False(timer.Update(1f));
        Assert.Equal(1, fired);

        timer.Start();
        timer.Stop(false);
        Assert.Equal(1, fired);
        timer.Stop();
        Assert.Equal(2, fired);
    }

    [Fact]
    public void XmlBuilderWritesNestedElementsAndReturnsToTheParent()
    {
        string xml = new XmlBuilder().SetEncoding("utf-8")
            .Start("profile").AddElement("name", "Anna").AddElement("runs", 3).Start("options").AddElement("tilt", true).EndElement()
            .AddElement("id", "x").ToXml();

        Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-8\"?><profile><name>Anna</name><runs>3</runs><options><tilt>True</tilt></options><id>x</id></profile>", xml);
    }
}
