using UnityEngine;
using Xunit;

/// <summary>
/// The start of the game: the rules it rests on.
/// </summary>
public class LaunchTests : EngineTest
{
    [Fact]
    public void AdminFlagsAreInForceOnlyWhereTheEnvironmentAllowsThem()
    {
        PlayerPrefs.SetInt("AdminFlags.fullParty", 1);

        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Production;
        Assert.False(AdminFlags.IsSet("fullParty"));

        BuildConfig.ActiveEnvironment = BuildConfig.BuildEnvironment.Local;
        Assert.True(AdminFlags.IsSet("fullParty"));
        Assert.False(AdminFlags.IsSet("freeResources"));
    }
}
