using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    private static Vignette MenuVignette()
    {
        Play.Find<Volume>("Global Volume").profile.TryGet(out Vignette vignette);
        return vignette;
    }

    [Fact]
    public void Menu_SoundSwitchMutesAndRestores_PlayFadesOutAndLoadsGameOnce()
    {
        Play.Start("Menu");
        Play.Seconds(0.5f);
        Vignette vignette = MenuVignette();
        Assert.Equal(0.5f, vignette.center.value.x, 3);
        Assert.Equal(0.3f, vignette.center.value.y, 3);
        float first = vignette.intensity.value;
        Play.Seconds(0.2f);
        Assert.NotEqual(first, vignette.intensity.value);
        Assert.InRange(vignette.intensity.value, 0.45f - 0.04f, 0.45f + 0.04f);

        Program.Perform("slide VolumeSlider 0.3");
        Program.Perform("press SwitchSound");
        Slider slider = Play.Find<Slider>("VolumeSlider");
        Assert.Equal(0f, AudioManager.GlobalVolume);
        Assert.False(slider.interactable);
        Assert.NotNull(GameObject.Find("SoundOffIcon"));
        Program.Perform("press SwitchSound");
        Assert.Equal(0.3f, AudioManager.GlobalVolume, 4);
        Assert.True(slider.interactable);
        Assert.Null(GameObject.Find("SoundOffIcon"));

        BonfireController bonfire = Play.Find<BonfireController>("Bonfire");
        SpriteRenderer overlay = Play.Find<SpriteRenderer>("FadeOverlay");
        Program.Perform("press Play");
        Assert.False(bonfire.enabled);
        Play.Seconds(1f);
        float darkening = vignette.intensity.value;
        Program.Perform("press Play");
        Play.Seconds(0.1f);
        Assert.True(vignette.intensity.value > darkening);
        Play.Until(() => overlay.color.a >= 1f, 3f);
        Assert.Equal(1f, vignette.intensity.value, 3);
        Assert.Equal(Color.black, vignette.color.value);
        Assert.DoesNotContain("[Scene] Game", Play.Output);
        Play.Seconds(0.1f);
        Assert.Single(Play.Output.Split('\n'), line => line == "[Scene] Game");
    }

    [Theory]
    [InlineData("", "")]
    [InlineData("BestScore=1234", "Лучший забег: 1234")]
    public void Menu_ShowsStoredBestScore(string prefs, string shown)
    {
        Play.Start("Menu", prefs);
        Play.Seconds(0.1f);
        Assert.Equal(shown, Play.Find<TMP_Text>("BestScore").text);
    }

    [Fact]
    public void Menu_SlidVolumeIsStoredAndBackOnTheSliderInANewRun()
    {
        Play.Start("Menu");
        Play.Seconds(0.1f);
        Program.Perform("slide VolumeSlider 0.3");
        Assert.Equal(0.3f, AudioManager.GlobalVolume, 4);

        Play.Start("Menu", File.ReadAllText(PlayerPrefs.FilePath));
        Play.Seconds(0.1f);
        Assert.Equal(0.3f, Play.Find<Slider>("VolumeSlider").value, 4);
        Assert.Equal(0.3f, AudioManager.GlobalVolume, 4);
    }

    [Fact]
    public void Menu_ExitEndsTheRun()
    {
        Play.Start("Menu");
        Play.Seconds(0.1f);
        Program.Perform("press Exit");
        Assert.True(Engine.Quitting);
    }

    [Fact]
    public void MenuAudio_TrackFadesInToTheGlobalVolumeAndFollowsIt()
    {
        Play.Start("Menu");
        Assert.Contains("[Audio] AudioManager: play Menu", Play.Output);
        Play.Seconds(0.5f);
        AudioSource track = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.isPlaying);
        Assert.InRange(track.volume, 0.1f, 0.7f);
        Play.Seconds(1.5f);
        Assert.Equal(0.8f, track.volume, 4);
        Program.Perform("slide VolumeSlider 0.5");
        Assert.Equal(0.5f, track.volume, 4);
    }
}
