/*
 * Checks DataQueueByDevice's limits with a worked case: 205 items for one device and 25 more
 * devices.
 */
using System;
using System.Collections.Generic;
using Bluetooth;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RuleTests
{
    [Fact]
    public void DataQueueByDevice_KeepsOrderDropsTheOldestAndLimitsDevices()
    {
        var queue = new DataQueueByDevice<int>();
        for (int i = 0; i < 205; i++) queue.Enqueue("a", i);
        for (int d = 0; d < 25; d++) queue.Enqueue("device" + d, d);

        Assert.True(queue.TryDequeue("a", out var first, out var left));
        // 205 were queued, so the oldest five (0 to 4) were dropped. That leaves 200, and 199
        // after this dequeue.
        Assert.Equal((5, 199), (first, left));
        Assert.True(queue.TryDequeue("device18", out _));
        // "a" plus device0 to device18 makes 20 devices. device19 was refused and reports zero
        // left.
        Assert.False(queue.TryDequeue("device19", out _, out var none));
        Assert.Equal(0, none);
    }
}
