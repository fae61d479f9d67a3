using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class RulesTests
{
    [Fact]
    public void PlayerData_KeepsTheHigherScoreAndStoresIt()
    {
        Play.Start("Menu");
        // The lower second score must not replace the stored best, and the kept value must reach
        // the prefs file.
        PlayerData.UpdateBestScore(500);
        PlayerData.UpdateBestScore(300);
        Assert.Equal(500, PlayerData.BestScore);
        Assert.Contains("BestScore=500", File.ReadAllText(PlayerPrefs.FilePath));
    }

    [Fact]
    public void NoisePattern_SameValueForSameArguments_InRange_OtherSeedOtherLandscape()
    {
        var noise = ScriptableObject.CreateInstance<NoisePattern>();
        float[] a = Enumerable.Range(0, 300).Select(x => noise.GetNoiseValue(x, 0, 1337)).ToArray();
        float[] b = Enumerable.Range(0, 300).Select(x => noise.GetNoiseValue(x, 0, 1337)).ToArray();
        float[] other = Enumerable.Range(0, 300).Select(x => noise.GetNoiseValue(x, 0, 42)).ToArray();
        Assert.Equal(a, b);
        Assert.All(a, v => Assert.InRange(v, 0f, 1f));
        // A spread above 0.3 shows the values vary, and steps below 0.2 between neighbours show
        // they change smoothly.
        Assert.True(a.Max() - a.Min() > 0.3f);
        Assert.True(a.Zip(a.Skip(1)).All(p => System.Math.Abs(p.First - p.Second) < 0.2f));
        Assert.NotEqual(a, other);
    }
}
