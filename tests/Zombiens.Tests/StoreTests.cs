using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ClientSDK.Renrevel;
using ClientSDK.Utils;
using Microsoft.AspNetCore.Builder;
using Prime31;
using UnityEngine;
using Xunit;

/// <summary>
/// The store and the device around the game, in the Launch scene as the Player builds it (with its
/// server down: neither needs one, but for a purchase validated with the server) and an account, as after login.
/// </summary>
public class StoreTests : EngineTest
{
    private static readonly WebApplication App = Server.Program.Start("http://127.0.0.1:0");

    private static void LaunchWithAccount(DateTime createdAt)
    {
        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Local;
        // All three addresses go to port 1 on loopback rather than to App, which keeps the server
        // down as the summary says.
        BuildConfig.ActiveConfig.ApiServer = BuildConfig.ActiveConfig.AssetServer = BuildConfig.ActiveConfig.MetricsUrl = "http://127.0.0.1:1/";
        SceneBuilders.Register();
        Application.LoadLevel(Scenes.Launch.ToString());
        Assert.True(EngineLoop.RunUntil(() => StaticData.HasData, 10f, true));
        // The account is built from JSON holding only CreatedAt, written in the round-trip "o"
        // format so the exact instant is read back.
        Account.Init(Json.GetObjectFromJson<Account>("{\"CreatedAt\":\"" + createdAt.ToString("o") + "\"}"));
    }

    private static ProductPurchase Buy(string productId)
    {
        var purchase = ProductPurchaser.Purchase(Product.GetProduct(productId));
        UnityEngine.Object.FindObjectOfType<ProductPurchaser>().StartCoroutine(purchase);
        EngineLoop.Frames(2);
        // Read two frames after the start, so the purchase must settle within them for Value to be
        // set.
        return purchase.Value;
    }

    [Fact]
    public void TheUnpaidStoreRefusesAPurchase()
    {
        LaunchWithAccount(DateTime.UtcNow);

        Assert.Equal(PurchaseResult.FAILED, Buy("parking_lot").Result);
        Assert.False(Account.Instance.PrivateData.PurchaseLog.HasPurchased);
    }

    [Fact]
    public void APaidPurchaseIsLoggedSavedAndUnlocksWhatItSells()
    {
        // Makes GoogleIAB answer purchases as paid; finally sets it back so later tests see the
        // unpaid store.
        GoogleIAB.AnswerPaid(true);
        try
        {
            LaunchWithAccount(DateTime.UtcNow);

            var purchase = Buy("parking_lot");
            Assert.Equal(PurchaseResult.SUCCESSFUL, purchase.Result);
            Assert.Contains("parking_lot", purchase.Receipt);
            Assert.Equal(0.99f, Account.Instance.PrivateData.PurchaseLog.PurchaseTotal);
            // Read back from PlayerPrefs to show the purchase was saved, not only kept in memory.
            var saved = Json.GetObjectFromJson<Account>(PlayerPrefs.GetString(Account.ACCOUNT_KEY));
            Assert.True(saved.PrivateData.PurchaseLog.HasPurchasedProduct("parking_lot"));
        }
        finally
        {
            GoogleIAB.AnswerPaid(false);
        }
    }

    [Fact]
    public void APaidPurchaseValidatedWithTheServerEndsWithTheServersAnswer()
    {
        GoogleIAB.AnswerPaid(true);
        try
        {
            LaunchTests.Launch(App.Urls.First() + "/");
            var created = BaseJalvoZa<ServerMessage, Account>.Instance.CreateAccount();
            Assert.True(EngineLoop.RunUntil(() => created.Done, 10f, true));
            var purchaser = UnityEngine.Object.FindObjectOfType<ProductPurchaser>();
            purchaser.ValidatePurchasesWithRenrevel = true;

            var purchase = ProductPurchaser.Purchase(Product.GetProduct("parking_lot"));
            purchaser.StartCoroutine(purchase);
            // Waits up to ten seconds, since the answer comes back over HTTP.
            Assert.True(EngineLoop.RunUntil(() => purchase.Value != null, 10f, true));

            // The server stand-in reaches no store, so it refuses every receipt.
            Assert.Equal(PurchaseResult.INVALID, purchase.Value.Result);
            Assert.Equal(HttpStatusCode.BadRequest, purchase.Value.StatusCode);
            Assert.False(Account.Instance.PrivateData.PurchaseLog.HasPurchased);
        }
        finally
        {
            GoogleIAB.AnswerPaid(false);
        }
    }

    [Fact]
    public void ARestoreFromTheUnpaidStoreRestoresNothing()
    {
        LaunchWithAccount(DateTime.UtcNow);
        var restored = new List<string>();
        // Subscribing and unsubscribing the same method group removes the same handler, since
        // delegates to one method on one target compare equal.
        IAPInterface.PurchaseRestored += restored.Add;

        UnityEngine.Object.FindObjectOfType<ProductPurchaser>().RestorePurchases();
        EngineLoop.Frames(2);
        IAPInterface.PurchaseRestored -= restored.Add;

        Assert.Empty(restored);
        Assert.False(Account.Instance.PrivateData.PurchaseLog.HasPurchased);
    }

    [Fact]
    public void PausingTheGameOfAFortnightOldAccountSchedulesEachReminderOnce()
    {
        LaunchWithAccount(DateTime.UtcNow.AddDays(-15));
        // Cleared first so only reminders scheduled by this pause and resume are counted.
        LocalNotificationService.Scheduled.Clear();

        EngineLoop.Pause(true);
        EngineLoop.Pause(false);

        var types = LocalNotificationRegistry.NotificationType.Values;
        // Each of the five reminder types appears once, in this order; ids are mapped back to
        // names through the registry.
        Assert.Equal(new[] { "D2_RE", "D4_RE", "D7_RE", "Daily", "BiWeekly" },
            LocalNotificationService.Scheduled.Select(n => types.Single(t => t.Key == n.Id).Name));
        // The last one, BiWeekly, must fire within the minute before fourteen days from now.
        Assert.InRange(LocalNotificationService.Scheduled.Last().FireTime, DateTime.UtcNow.AddDays(14).AddMinutes(-1), DateTime.UtcNow.AddDays(14));
        Assert.Empty(LocalNotificationRegistry.GetSentNotifications());
    }
}
