/*
 * Plays through the settings panel. One test flips every toggle and both volume sliders, then
 * checks the log, the audio mixer and the restored panel after a restart. The other checks that
 * the hidden code field opens only after an exact nine-tap sequence on the toggles.
 */
using System;
using Xunit;

public class SettingsTests
{
    const string Open = "click Menu", Settings = "click Settings";

    [Fact]
    public void EachSettingChangesAndIsStillSoAfterARestart()
    {
        var play = new Play();
        // Each toggle is clicked once from its default, so screen shake and notifications turn off
        // and banner ads turn on.
        play.Do("wait 2", Open, "wait 1", Settings, "wait 1",
                "click ScreenShake", "click Notifications", "click BannerAds", "type MusicVolume 0.3", "type SoundVolume 0.6");
        Assert.Contains("setting {type=sshake, value=False}", play.Log);
        Assert.Contains("setting {type=bannerads, value=True}", play.Log);
        float db;
        Assert.True(Play.Find<GUIManagerTE>().Mixer.GetFloat("MusicVolume", out db));
        // The mixer holds decibels: 20 · log10(0.3) ≈ −10.46 dB.
        Assert.Equal(20 * Math.Log10(0.3), db, 3);

        var again = play.Restart();
        again.Do("wait 2");
        Assert.True(Play.Find<GUIManagerTE>().Mixer.GetFloat("SoundVolume", out db));
        // 0.6 gives 20 · log10(0.6) ≈ −4.44 dB, still set after the restart.
        Assert.Equal(20 * Math.Log10(0.6), db, 3);
        // Banner ads stayed on, so their production bonus shows.
        Assert.Contains("BioMassBonus: +20%", again.Screen());
        again.Do(Open, "wait 1", Settings, "wait 1");
        var ui = Play.Find<UISettings>();
        Assert.False(ui.TGL_ScreenShake.isOn);
        Assert.False(ui.TGL_BannerNotif.isOn);
        Assert.True(ui.TGL_BannerAds.isOn);
        Assert.Equal(0.3f, ui.SLD_MusicVolume.value);
        Assert.Equal(0.6f, ui.SLD_SoundVolume.value);
    }

    [Fact]
    public void TheCodeFieldShowsOnlyAfterTheWholeTapPatternInARow()
    {
        string[] pattern = { "ScreenShake", "Notifications", "BannerAds", "Notifications", "BannerAds", "Notifications", "ScreenShake", "ScreenShake", "ScreenShake" };
        var play = new Play();
        play.Do("wait 2", Open, "wait 1", Settings, "wait 1");
        // Eight right taps, then a wrong one: the pattern starts over.
        for (int i = 0; i < 8; i++)
            play.Do("click " + pattern[i]);
        // The ninth tap should be ScreenShake, so Notifications breaks the run.
        play.Do("click Notifications");
        Assert.Contains("SettingsCode is inactive", play.Do("type SettingsCode X"));

        foreach (var tap in pattern)
            play.Do("click " + tap);
        // An empty reply means the field took the typing, so it is now active.
        Assert.Equal("", play.Do("type SettingsCode X"));
    }
}
