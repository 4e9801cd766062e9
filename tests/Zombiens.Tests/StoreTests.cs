using System;
using UnityEngine;
using Xunit;

public class StoreTests : EngineTest
{
    [Fact]
    public void RecapturesAreScheduledOnceEachAndNoneIsSentYet()
    {
        LocalNotificationRegistry.ScheduleRecaptures();
        LocalNotificationRegistry.ScheduleRecaptures();

        var d2 = LocalNotificationService.Scheduled.FindAll(n => n.Id == LocalNotificationRegistry.NotificationType.D2_RE.Key);
        Assert.Single(d2);
        Assert.InRange(d2[0].FireTime, DateTime.UtcNow.AddDays(2).AddMinutes(-1), DateTime.UtcNow.AddDays(2));
        Assert.Empty(LocalNotificationRegistry.GetSentNotifications());
    }
}
