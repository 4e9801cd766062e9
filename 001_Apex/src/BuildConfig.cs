/*
 * Maps each build environment to its endpoints and keys. Setting ActiveEnvironment looks up the
 * matching entry and exposes it as ActiveConfig, which AppController reads during startup.
 */
using System.Collections.Generic;

public static class BuildConfig
{

    public enum BuildEnvironment
    {
        NotSet,
        Local,
        Mimelia,
        Integration,
        Staging,
        Production
    }

    /// <summary>
    /// Per-environment settings; NotSet has no entry. Any field an entry leaves out stays null, and
    /// AdminFlags stays false wherever it is not set.
    /// </summary>
    private static Dictionary<BuildEnvironment, ConfigEntry> Configs = new Dictionary<BuildEnvironment, ConfigEntry>
    {
        { BuildEnvironment.Local, new ConfigEntry {
            AssetServer = "http://localhost:9000/assets/",
            ApiServer = "http://localhost:9000/", 
            MetricsUrl = "http://localhost:9000/v2/metrics",
            FacebookAppId = "YOUR_FACEBOOK_DEV_APP_ID",
            FacebookProductsUrl = "http://assets-integration.backend.example/18/html/products/",
            FacebookNamespace = "zombiens-dev",
            EncryptionKey = "YOUR_ENCRYPTION_KEY",
            AdminFlags = true
        }},

        { BuildEnvironment.Mimelia, new ConfigEntry {
            AssetServer = "http://assets-integration.backend.example/18/",
            ApiServer = "http://dev2.devserver.example:9000/", 
            MetricsUrl = "http://metrics-staging.backend.example/v2/metrics",
            FacebookAppId = "YOUR_FACEBOOK_DEV_APP_ID",
            FacebookProductsUrl = "http://assets-integration.backend.example/18/html/products/",
            FacebookNamespace = "zombiens-dev",
            EncryptionKey = "YOUR_ENCRYPTION_KEY",
            AdminFlags = true
        }},

        { BuildEnvironment.Integration, new ConfigEntry {
            AssetServer = "http://assets-integration.backend.example/18/",
            ApiServer = "http://play-integration.backend.example/", 
            MetricsUrl = "http://metrics-staging.backend.example/v2/metrics",
            FacebookAppId = "YOUR_FACEBOOK_DEV_APP_ID",
            FacebookProductsUrl = "http://assets-integration.backend.example/18/html/products/",
            EncryptionKey = "YOUR_ENCRYPTION_KEY",
            AdminFlags = true
        }},

        { BuildEnvironment.Staging, new ConfigEntry {
            AssetServer = "http://assets-staging-cdn.backend.example/18/",
            ApiServer = "https://play-staging.backend.example/", 
            MetricsUrl = "http://metrics-staging.backend.example/v2/metrics",
            FacebookProductsUrl = "http://assets.backend.example/18/html/products/",
            FacebookAppId = "YOUR_FACEBOOK_APP_ID",
            EncryptionKey = "YOUR_ENCRYPTION_KEY"
        }},

        { BuildEnvironment.Production, new ConfigEntry {
            AssetServer = "http://assets-cdn.backend.example/18/",
            ApiServer = "https://play.backend.example/", 
            MetricsUrl = "http://metrics.backend.example/v2/metrics",
            FacebookAppId = "YOUR_FACEBOOK_APP_ID",
            FacebookProductsUrl = "http://assets.backend.example/18/html/products/",
            EncryptionKey = "YOUR_PRODUCTION_ENCRYPTION_KEY"
        }}
    };

    /// <summary>
    /// Starts as NotSet, and ActiveConfig stays null until the setter runs.
    /// </summary>
    private static BuildEnvironment _activeEnvironment = BuildEnvironment.NotSet;

    public static BuildEnvironment ActiveEnvironment {
        get
        {
            return _activeEnvironment;
        }
        set
        {
            // The lookup happens before the field is written, so a missing key throws and leaves
            // the previous environment and config unchanged.
            ActiveConfig = Configs[value];
            _activeEnvironment = value;
        }
    }

    public static ConfigEntry ActiveConfig { get; private set; }

    /// <summary>
    /// Plain data holder for one environment's settings.
    /// </summary>
    public class ConfigEntry
    {
        public string AssetServer;
        public string ApiServer;
        public string MetricsUrl;
        public string FacebookAppId;
        public string FacebookProductsUrl;
        public string FacebookNamespace;
        public string EncryptionKey;
        public bool AdminFlags;
    }
}
