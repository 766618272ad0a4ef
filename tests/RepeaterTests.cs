using System;
using Xunit;

public class RepeaterTests
{
    [Fact]
    public void TriggerKeepsTheOvershootCappedAtAFractionOfTheInterval()
    {
        var r = new Repeater(2);
        r.Update(TimeSpan.FromSeconds(2.5));
        Assert.True(r.Expired);
        r.Trigger(0.5f);
        Assert.Equal(0.5f, r.TimeSince, 3);
        Assert.False(r.Expired);

        r.SetTime(5);
        r.Trigger(0.5f);
        Assert.Equal(1f, r.TimeSince, 3);
    }
}
