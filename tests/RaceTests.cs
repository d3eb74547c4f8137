using Bitwise;
using Magic.Game.Common.User;
using RaceControls;
using Xunit;

public class RaceTests : GameTest
{
    [Fact]
    public void SkiSettingsAreSavedInTheProfileAndKeptEncryptedInARun()
    {
        ControlNode.EnsureRoot();
        AppConfig.LoadAppConfig(true);
        App.Serialization.MagicSerializer.InitializeContractTypes();
        ControlNode.GetRoot().AddChild(State.EnsureRoot<ProfileManager>());
        SkiSettings fresh = new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN);
        Assert.Equal(70, fresh.carve);

        fresh.ApplyPreset(SkiSettings.Preset.EXTREME);
        fresh.SaveSettings();
        SkiSettings saved = new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.SUN);
        Assert.True(saved.MatchesSettings(fresh));
        Assert.Equal(70, new SkiSettings(GameMode.DEFAULT, "Alpine", Weather.ICE).carve);

        SkiSettings kept = SkiSettings.Decrypt(SkiSettings.Encrypt(saved));
        Assert.True(kept.MatchesSettings(saved));
        Assert.True(kept.IsValidFor(GameMode.DEFAULT, "Alpine", Weather.SUN));
        Assert.False(kept.IsValidFor(GameMode.DEFAULT, "Forest", Weather.SUN));
        kept.speed = 61;
        Assert.False(kept.IsValidFor(GameMode.DEFAULT, "Alpine", Weather.SUN));
    }
}
