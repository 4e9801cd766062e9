// Stands in for the Facebook SDK for Unity (FB, FBResult, FBSettings, Facebook.FacebookDelegate,
// Facebook.HttpMethod). Sign-in is not rebuilt: Init completes, Login answers "not available" and
// nobody is signed in, and the Graph API answers with that error. Only a test's own SignIn call
// signs a user in: the next Login then succeeds as that user, and Graph API calls are answered by
// the graph the test hands in.
using System;
using System.Collections.Generic;

namespace Facebook
{
    public delegate void FacebookDelegate(FBResult result);

    public enum HttpMethod
    {
        GET,
        POST,
        DELETE
    }
}

public class FBResult
{
    public FBResult(string text, string error = null)
    {
        Text = text;
        Error = error;
    }

    public string Text { get; private set; }

    public string Error { get; private set; }
}

public static class FBSettings
{
    public static string AppId = string.Empty;
    public static bool Cookie = true;
    public static bool Logging = true;
    public static bool Status = true;
    public static bool Xfbml = false;
    public static bool FrictionlessRequests = true;
}

public static class FB
{
    private const string NotAvailable = "Facebook is not available";

    private static string s_testUserId;
    private static string s_testAccessToken;
    private static Func<string, Facebook.HttpMethod, Dictionary<string, string>, string> s_graph;

    public static bool IsLoggedIn { get; private set; }

    public static string UserId { get; private set; }

    public static string AccessToken { get; private set; }

    /// <summary>
    /// For tests: the next Login succeeds as userId, and the graph answers each API call (query,
    /// method, form) with the response text. A null userId signs out and ends the test user.
    /// </summary>
    public static void SignIn(string userId, string accessToken, Func<string, Facebook.HttpMethod, Dictionary<string, string>, string> graph)
    {
        s_testUserId = userId;
        s_testAccessToken = accessToken;
        s_graph = graph;
        IsLoggedIn = false;
        UserId = AccessToken = null;
    }

    public static void Init(Action onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml, bool frictionlessRequests)
    {
        onInitComplete();
    }

    public static void ActivateApp()
    {
    }

    public static void Login(string scope, Facebook.FacebookDelegate callback)
    {
        if (s_testUserId == null)
        {
            callback(new FBResult(null, NotAvailable));
            return;
        }
        IsLoggedIn = true;
        UserId = s_testUserId;
        AccessToken = s_testAccessToken;
        callback(new FBResult("{\"user_id\":\"" + UserId + "\"}"));
    }

    public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback, Dictionary<string, string> formData = null)
    {
        if (!IsLoggedIn)
        {
            callback(new FBResult(null, NotAvailable));
            return;
        }
        callback(new FBResult(s_graph(query, method, formData)));
    }

    /// <summary>A post with a form (a photo upload); the graph sees the query alone.</summary>
    public static void API(string query, Facebook.HttpMethod method, Facebook.FacebookDelegate callback, UnityEngine.WWWForm formData)
    {
        API(query, method, callback, (Dictionary<string, string>)null);
    }
}
