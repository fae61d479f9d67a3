using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;
using State = GameSceneManager.GameState;

public class GameTests
{
    [Fact]
    public void GameStart_FadesInRaisesTheSunSpawnsACampOfFiveAndWakesThemIntoGameplay()
    {
        Play.Start("Game");
        Engine.Frame();
        SpriteRenderer filter = Play.Find<SpriteRenderer>("FadeFilter");
        Light sun = Play.Find<Light>("Sun");
        Assert.Equal(1f, filter.color.a);
        Assert.Equal(0f, sun.intensity);
        Assert.Null(GameObject.Find("AbilityPanel"));

        Play.Until(() => Play.State == State.Gameplay, 1f);
        Assert.Contains("[Менеджер Игры] Смена состояния: Initialization -> Gameplay", Play.Output);
        Assert.Contains("[Audio] AudioManager: play MainRun", Play.Output);
        Assert.NotNull(GameObject.Find("AbilityPanel"));
        Assert.NotNull(GameObject.Find("ProgressBar"));
        Assert.True(Play.Find<Storm>("Storm").enabled);
        Assert.True(AbilitiesManager.Instance.enabled);

        var cheliks = Play.Cheliks();
        Assert.Equal(5, cheliks.Count);
        Assert.All(cheliks, ai =>
        {
            Assert.True(ai.enabled);
            Assert.True(ai.GetComponent<Animator>().enabled);
            Assert.InRange(ai.transform.position.x, -5.5f, 5.8f);
            Assert.Equal(Play.Surface(ai.transform.position.x) + 0.5f, ai.transform.position.y, 2);
        });
        Transform camp = CheliksSpawner.Instance.transform.Cast<Transform>().Single(t => t.GetComponent<BonfireController>() != null);
        Assert.Equal(new Vector2(0.5f, Play.Surface(0.5f)), (Vector2)camp.position);

        Play.Seconds(3f);
        Assert.InRange(filter.color.a, 0.05f, 0.95f);
        Assert.InRange(sun.intensity, 40f, 760f);
        Play.Seconds(2f);
        Assert.True(filter.color.a < 0.05f);
        Assert.True(Play.Find<Ecliptor>("Ecliptor").enabled);
    }

    [Fact]
    public void LevelStreaming_MakesTerrainAheadClearsItBehindAndEndsOnAFlatPlatformWithTheRocket()
    {
        Play.StartGameplay();
        Tilemap map = Links.LevelMap;
        Assert.True(map.HasTile(new Vector3Int(0, -7, 0)));
        Assert.True(map.HasTile(new Vector3Int(20, -7, 0)));
        Assert.False(map.HasTile(new Vector3Int(30, -7, 0)));

        Play.Until(() => Play.State == State.LevelEndReached, 80f);
        Assert.Contains("[Генератор] Ракета успешно установлена на X: 150 за кадром!", Play.Output);
        Assert.True(map.HasTile(new Vector3Int(LevelGenerator.MaxGeneratedX, -7, 0)));
        Assert.DoesNotContain(Enumerable.Range(-10, 25), y => map.HasTile(new Vector3Int(0, y, 0)));
        float platform = Play.Surface(150.5f);
        Assert.All(Enumerable.Range(147, 7), x => Assert.Equal(platform, Play.Surface(x + 0.5f)));
        Assert.True(Rocket.Instance.gameObject.activeSelf);
        Assert.Equal(new Vector3(150f, platform, 0f), Rocket.Instance.transform.position);

        Play.Seconds(3f);
        Assert.Equal(150f, Camera.main.transform.position.x, 1);
    }

    [Fact]
    public void Camera_StaysUntilAChelikRunsFollowsTheLeaderAndScrollsOnWhenNobodyRuns()
    {
        Play.Start("Game");
        Engine.Frame();
        Assert.Equal(0f, Camera.main.transform.position.x);
        Play.Until(() => Play.State == State.Gameplay, 1f);
        Play.Seconds(8f);
        Assert.Equal(Play.Cheliks().Where(ai => ai.enabled).Max(ai => ai.transform.position.x), Camera.main.transform.position.x, 0);

        foreach (CheliksAI ai in Play.Cheliks()) ai.InjuryCritical(false);
        Play.Seconds(0.5f);
        Assert.Contains("[Камера] Все бегущие челики погибли. Включен автоскролл.", Play.Output);
        float x = Camera.main.transform.position.x;
        Play.Seconds(1f);
        Assert.Equal(x + 3f, Camera.main.transform.position.x, 1);
        Play.Until(() => Play.Output.Contains("[Камера] Обнаружен активный челик! Возврат к слежению."), 30f);
    }

    [Fact]
    public void ProgressBar_FollowsTheCameraAndTheStorm_RocketIconAtTheEnd()
    {
        Play.StartGameplay();
        Play.Seconds(10f);
        float progress = Camera.main.transform.position.x / 150f;
        float storm = Mathf.Clamp01(Play.Find<Storm>("Storm").transform.position.x / 150f);
        Assert.Equal(progress, Play.Find<UnityEngine.UI.Slider>("Progress").value, 2);
        Assert.Equal(Mathf.Lerp(-300f, 300f, progress), Play.Find<RectTransform>("CameraIcon").anchoredPosition.x, 0);
        Assert.Equal(Mathf.Lerp(-300f, 300f, storm), Play.Find<RectTransform>("StormIcon").anchoredPosition.x, 0);
        Assert.Equal(300f, Play.Find<RectTransform>("RocketIcon").anchoredPosition.x);
    }
}
