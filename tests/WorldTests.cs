using System.Linq;
using UnityEngine;
using Xunit;
using State = GameSceneManager.GameState;

public class WorldTests
{
    [Fact]
    public void Bonfire_FlamesSway_GoesOutFourSecondsAfterTheLastChelikLeft_ThenSolidGarbageAndFalls()
    {
        Play.StartGameplay();
        BonfireController bonfire = CheliksSpawner.Instance.GetComponentInChildren<BonfireController>();
        Transform flame = bonfire.transform.GetChild(0);
        Vector3 scale = flame.localScale;
        Engine.Frame();
        // A single frame must already change the flame scale, so the sway animates every frame.
        Assert.NotEqual(scale, flame.localScale);

        float lastInRange = 0f;
        Play.Until(() =>
        {
            // The loop keeps the last time any chelik was in range. The fire must go out 4 s after
            // that, with about a frame of slack.
            if (Play.Get<bool>(bonfire, "_hasCheliksInRange")) lastInRange = Time.time;
            return !bonfire.enabled;
        }, 12f);
        Assert.InRange(Time.time - lastInRange, 3.95f, 4.1f);
        Assert.False(Play.Get<ParticleSystem>(bonfire, "_smokeParticles").isPlaying);
        Assert.True(bonfire.GetComponent<BoxCollider2D>().enabled);
        // Cast<Transform>() yields only direct children, so this checks the root and its first
        // level.
        Assert.All(bonfire.transform.Cast<Transform>().Append(bonfire.transform), t => Assert.Equal(LayerMask.NameToLayer("Garbage"), t.gameObject.layer));

        Play.Until(() => Play.Output.Contains("[Костер] Пламя полностью угасло."), 2f);
        Assert.False(flame.gameObject.activeSelf);
        Assert.Equal(RigidbodyType2D.Dynamic, bonfire.GetComponent<Rigidbody2D>().bodyType);
        float y = bonfire.transform.position.y;
        // With the tile under it removed, the now Dynamic body must drop more than half a unit in
        // half a second.
        Links.LevelMap.SetTile(new Vector3Int(0, Mathf.RoundToInt(y) - 1, 0), null);
        Play.Seconds(0.5f);
        Assert.True(bonfire.transform.position.y < y - 0.5f);
    }

    [Fact]
    public void Storm_SpinsUpThenMoves_PullsBodies_PutsOutBonfires_KillsCheliksAndClearsGarbage()
    {
        Play.StartGameplay();
        Storm storm = Play.Find<Storm>("Storm");
        CircleCollider2D pull = Play.Find<CircleCollider2D>("Attractor");
        Play.Seconds(1.5f);
        Assert.InRange(storm.GetComponent<ParticleSystem>().emission.rateOverTime.constant, 50f, 150f);
        Assert.InRange(pull.radius, 1.5f, 3.5f);
        // During spin-up the storm stays at its start x. It only moves after the launch message.
        Assert.Equal(-16f, storm.transform.position.x);
        Play.Until(() => Play.Output.Contains("Буря устремилась вперед!"), 2f);
        Assert.Equal(5f, pull.radius);
        float x = storm.transform.position.x;
        Play.Seconds(1f);
        // The storm moves at 1 unit per second, compared to one decimal place.
        Assert.Equal(x + 1f, storm.transform.position.x, 1);

        var cheliks = Play.Cheliks();
        BonfireController camp = CheliksSpawner.Instance.GetComponentInChildren<BonfireController>();
        float stormX = storm.transform.position.x;
        // The camp and the second chelik sit 3 units ahead of the storm, inside the 5-unit pull
        // radius. The first chelik sits at the storm's centre.
        camp.transform.position = new Vector3(stormX + 3f, Play.Surface(stormX + 3f), 0f);
        cheliks[0].transform.position = new Vector3(stormX, Play.Surface(stormX) + 0.5f, 0f);
        cheliks[1].transform.position = new Vector3(stormX + 3f, Play.Surface(stormX + 3f) + 0.5f, 0f);
        Play.Seconds(0.1f);
        Assert.Contains("[Шторм] Порыв урагана затушил костер: Bonfire(Clone)", Play.Output);
        Assert.True(cheliks[0] == null);
        // A chelik killed by the storm adds nothing to the score.
        Assert.Equal(0, ScoreManager.CurrentScore);

        cheliks[1].InjuryCritical(false);
        Play.Seconds(0.5f);
        Rigidbody2D part = Links.GarbageContainer.Cast<Transform>().Select(t => t.GetComponent<Rigidbody2D>())
            .First(rb => rb.position.x > storm.transform.position.x + 1.5f);
        float vx = part.linearVelocity.x;
        Play.Seconds(0.2f);
        Assert.True(part.linearVelocity.x < vx - 0.2f);
        Play.Until(() => Links.GarbageContainer.childCount == 0, 5f);
    }

    [Fact]
    public void Storm_SpeedsUpAtTheLevelEndWithNobodyRunning_AndBlowsUpTheEmptyRocketForAVictory()
    {
        Play.StartGameplay();
        Play.Until(() => Play.State == State.LevelEndReached, 80f);
        // Killing every chelik leaves nobody running, and the storm then speeds up to 5 units per
        // second.
        foreach (CheliksAI ai in Play.Cheliks()) ai.InjuryCritical(false);
        Play.Seconds(0.2f);
        Transform storm = Play.Find<Storm>("Storm").transform;
        float x = storm.position.x;
        Play.Seconds(1f);
        Assert.Equal(x + 5f, storm.position.x, 1);

        Play.Until(() => Play.State == State.PlayerVictory, 40f);
        Assert.Contains("[Ракета] Буря взорвала пустую ракету!", Play.Output);
        Assert.Equal(10000, ScoreManager.CurrentScore);
        Play.Seconds(0.1f);
        Assert.True(Rocket.Instance == null);
        Assert.Contains("[Audio] AudioManager: play Defeat", Play.Output);

        Play.Until(() => GameObject.Find("MenuButton") != null, 30f);
        Assert.Contains("[Text] Title: ТОТАЛЬНАЯ АННИГИЛЯЦИЯ", Play.Output);
        Assert.Contains("[Text] RawScore: Сырые очки:  10000", Play.Output);
        Assert.Contains("[Text] MaxCombo: Максимальное комбо:  x1", Play.Output);
        Assert.Contains("[Text] RocketStatus: Статус ракеты:  УНИЧТОЖЕНА (+10000)", Play.Output);
        Assert.Contains("[Text] HumansEscaped: Людишек сбежало:  0(0)", Play.Output);
        // 10000 raw points plus the 10000 rocket bonus give 20000. That total also becomes the
        // stored best.
        Assert.Equal("ИТОГОВЫЙ СЧЕТ: 20000", Play.Find<TMPro.TMP_Text>("FinalScore").text);
        Assert.Contains("BestScore=20000", System.IO.File.ReadAllText(PlayerPrefs.FilePath));
        Program.Perform("press MenuButton");
        Play.Seconds(0.1f);
        Assert.Equal("Лучший забег: 20000", Play.Find<TMPro.TMP_Text>("BestScore").text);
    }

    [Fact]
    public void EndOfRun_HudFadesCreditsFadeInAndScroll_AClickSpeedsThemUp_ThenResults()
    {
        Play.StartGameplay();
        CanvasGroup hud = Play.Get<Canvas>(GameSceneManager.Instance, "_gameCanvas").GetComponent<CanvasGroup>();
        Play.Until(() => hud.alpha == 1f, 8f);
        GameSceneManager.Instance.ChangeState(State.PlayerDefeat);
        CanvasGroup credits = Play.Find<CanvasGroup>("Credits");
        RectTransform text = Play.Find<RectTransform>("CreditsText");
        Play.Seconds(0.5f);
        // At 0.5 s the credits are near half alpha and the HUD near 0.75. The credits reach full
        // alpha by 1.5 s.
        Assert.InRange(credits.alpha, 0.4f, 0.6f);
        Assert.InRange(hud.alpha, 0.7f, 0.8f);
        Play.Seconds(1f);
        Assert.Equal(1f, credits.alpha);
        float y = text.anchoredPosition.y;
        Play.Seconds(1f);
        // The credits scroll 200 units per second.
        Assert.Equal(y + 200f, text.anchoredPosition.y, 0);
        Program.Perform("press Credits");
        Assert.Contains("[Титры] Прокрутка ускорена в 10 раз.", Play.Output);
        y = text.anchoredPosition.y;
        Play.Seconds(0.1f);
        // After the click the same 200 units pass in 0.1 s, which is ten times faster.
        Assert.Equal(y + 200f, text.anchoredPosition.y, 0);
        Play.Until(() => GameObject.Find("Results") != null, 2f);
        Assert.Null(GameObject.Find("Credits"));
        Assert.Equal(0f, hud.alpha);
    }

    [Fact]
    public void Credits_WithATopPivotedText_EndOnlyOnceTheWholeTextIsPastTheTop()
    {
        Play.StartGameplay();
        RectTransform text = Play.Get<RectTransform>(Play.Get<CreditsControls>(GameSceneManager.Instance, "_creditsControls"), "_creditsTextRect");
        // A top pivot puts anchoredPosition at the text's top edge, so the end check must include
        // the text height.
        text.pivot = new Vector2(0.5f, 1f);
        GameSceneManager.Instance.ChangeState(State.PlayerDefeat);
        Program.Perform("press Credits");
        float highest = float.MinValue;
        Play.Until(() => { highest = Mathf.Max(highest, text.anchoredPosition.y); return GameObject.Find("Credits") == null; }, 10f);
        // The text's bottom has reached the top edge, 540 above the centre, within a frame of the sped-up scroll.
        Assert.InRange(highest - text.rect.height, 540f - 2000f / 60f, 540f);
    }

    [Fact]
    public void GameAudio_WindAtTheStart_RunTrackAtGameplay_CrossfadeToTheEndTrack()
    {
        Play.Start("Game");
        Engine.Frame();
        Assert.Contains("[Audio] AudioManager: play Wind", Play.Output);
        Play.Until(() => Play.State == State.Gameplay, 1f);
        AudioSource run = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.isPlaying && s.clip.name == "MainRun");
        AudioSource wind = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip?.name == "Wind");
        Play.Seconds(0.75f);
        // The run track is partway through its fade-in here and settles at 0.8. The wind then sits
        // at 0.6 of that, which is 0.48.
        Assert.InRange(run.volume, 0.3f, 0.5f);
        Play.Seconds(1f);
        Assert.Equal(0.8f, run.volume, 3);
        Assert.Equal(0.8f * 0.6f, wind.volume, 3);

        GameSceneManager.Instance.ChangeState(State.PlayerVictory);
        AudioSource end = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.isPlaying && s.clip.name == "Defeat");
        Play.Seconds(0.75f);
        // Midway through the crossfade both tracks sit near 0.4. Once it ends, the run track is
        // stopped and the end track is at 0.8.
        Assert.InRange(run.volume, 0.3f, 0.5f);
        Assert.InRange(end.volume, 0.3f, 0.5f);
        Play.Seconds(1f);
        Assert.False(run.isPlaying);
        Assert.Contains("[Audio] AudioManager: stop MainRun", Play.Output);
        Assert.Equal(0.8f, end.volume, 3);
    }

    [Fact]
    public void Rocket_PeopleBoardIt_ItTakesOffWhenNobodyRuns_ResultsOfADefeat_MenuAgain()
    {
        Play.Start("Menu", "BestScore=1234");
        Play.Seconds(0.5f);
        Program.Perform("press Play");
        Play.Until(() => Play.Output.Contains("[Ракета] Челик поднялся на борт. Всего: 1"), 120f);
        Play.Until(() => Play.State == State.PlayerDefeat, 60f);
        int aboard = Rocket.cheliksInside;
        // More than one person must have boarded before the rocket took off.
        Assert.True(aboard > 1);
        Assert.False(CheliksSpawner.HasActiveCheliks);
        Assert.Contains($"[Ракета] Взлёт! Людей на борту: {aboard}", Play.Output);
        Assert.Contains("[Audio] AudioManager: play RocketLaunch", Play.Output);
        float y = Rocket.Instance.transform.position.y;
        Play.Seconds(1f);
        // The rocket climbs 5 units per second.
        Assert.Equal(y + 5f, Rocket.Instance.transform.position.y, 1);

        Play.Until(() => GameObject.Find("MenuButton") != null, 30f);
        Assert.Contains("[Text] Title: ЧЕЛОВЕЧЕСТВО СПАСЛОСЬ", Play.Output);
        Assert.Contains("[Text] RocketStatus: Статус ракеты:  УЛЕТЕЛА (-10000)", Play.Output);
        Assert.Contains($"[Text] HumansEscaped: Людишек сбежало:  {aboard}({aboard * -1000})", Play.Output);
        // The rocket penalty plus 1000 per escaped person outweigh the run's points. The shown
        // total is 0, drawn in red.
        Assert.Equal("ИТОГОВЫЙ СЧЕТ: 0", Play.Find<TMPro.TMP_Text>("FinalScore").text);
        Assert.Equal(Color.red, Play.Find<TMPro.TMP_Text>("FinalScore").color);
        Program.Perform("press MenuButton");
        Play.Seconds(0.1f);
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // A run totalling 0 does not beat the stored 1234, so the best score stays unchanged.
        Assert.Equal("Лучший забег: 1234", Play.Find<TMPro.TMP_Text>("BestScore").text);
    }

    [Fact]
    public void Run_AbilitiesKillEveryChelikBeforeTheRocket_EndsInTheResultsOfAVictory()
    {
        Play.Start("Menu");
        Play.Seconds(0.5f);
        Program.Perform("press Play");
        Play.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Game" && Play.State == State.Gameplay, 5f);
        Program.Perform("press LaserButton");
        Play.Until(() =>
        {
            var leader = Play.Cheliks().Where(ai => ai.enabled).OrderBy(ai => ai.transform.position.x).LastOrDefault();
            // The ability is used only with at least 3 points. The click lands 0.3 ahead of the
            // rightmost enabled chelik.
            if (leader != null && AbilitiesManager.Instance.abilityPoints >= 3)
            {
                Program.Perform("click " + Play.At(leader.transform.position.x + 0.3f, leader.transform.position.y));
            }
            return Play.State == State.PlayerVictory;
        }, 150f);
        Assert.Equal(0, Rocket.cheliksInside);
        Play.Until(() => GameObject.Find("MenuButton") != null, 30f);
        Assert.Contains("[Text] Title: ТОТАЛЬНАЯ АННИГИЛЯЦИЯ", Play.Output);
        Assert.Contains("[Text] Description: Вы успешно зачистили планету от паразитов. Ракета уничтожена.", Play.Output);
    }
}
