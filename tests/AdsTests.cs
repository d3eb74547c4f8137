using App.Serialization;
using Bitwise;
using Core;
using UnityEngine;
using Xunit;

public class AdsTests : GameTest
{
    [Fact]
    public void NativeToolsAsksTheNativeSideForMemoryOnceTheFlagIsOn()
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        Globals.SetRuntimeFlag(FeatureFlags.NativeMemoryInfo, true);
        try
        {
            ControlNode.GetRoot().AddChild(State.EnsureRoot<NativeToolsPluginManager>());

            // the native side is not on this machine: it answers nothing
            Assert.NotNull(Globals.CurrentProvider);
            Assert.Equal(string.Empty, Globals.CurrentProvider());
            Assert.Equal(string.Empty, NativeToolsPluginManager.EnsureRoot());
        }
        finally
        {
            Globals.SetRuntimeFlag(FeatureFlags.NativeMemoryInfo, false);
        }
    }

    [Fact]
    public void AnIgaItemIsFoundByItsIdAndLocationTogether()
    {
        AppConfig.LoadAppConfig(true);
        XmlAppSectionIgaAds ads = AppConfig.GetSection<XmlAppSectionIgaAds>();

        Assert.Equal(1, ads.GetIgaItem("ButtonIgaMenu", 1).LocationId);
        Assert.Null(ads.GetIgaItem("ButtonIgaMenu", 2));
        Assert.Null(ads.GetIgaItem("ImageIgaMenu", 1));
    }
}
