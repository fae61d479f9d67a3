using System.Linq;
using UnityEngine;
using Xunit;

public class AbilityTests
{
    private static AbilitiesManager Manager => AbilitiesManager.Instance;

    [Fact]
    public void Abilities_RechargeUpToTwelve_ButtonsSelect_AClickCastsAtTheMouseAndSpendsTheCost()
    {
        Play.StartGameplay();
        Assert.Contains("[Text] LaserButtonCost: 3", Play.Output);
        Assert.Contains("[Text] BallButtonCost: 2", Play.Output);
        Assert.Contains("[Text] SpikesButtonCost: 4", Play.Output);
        Transform[] marks = Play.Get<Transform[]>(Manager, "MarksVisuals");
        Play.Seconds(2.05f);
        Assert.Equal(1, Manager.abilityPoints);
        Assert.Equal(1.5f, marks[0].localPosition.y);
        Assert.InRange(marks[1].localPosition.y, 0.01f, 0.1f);
        Play.Seconds(4f);
        Assert.Equal(3, Manager.abilityPoints);

        Program.Perform("press BallButton");
        Assert.NotNull(GameObject.Find("BallButtonSelected"));
        Program.Perform("press LaserButton");
        Assert.NotNull(GameObject.Find("LaserButtonSelected"));
        Assert.Null(GameObject.Find("BallButtonSelected"));
        Assert.Null(GameObject.Find("SpikesButtonSelected"));

        Program.Perform("click " + Play.At(3.3f, 0f));
        Engine.Frame();
        Assert.Equal(0, Manager.abilityPoints);
        Assert.All(marks.Take(3), mark => Assert.True(mark.localPosition.y < 0.1f));
        Transform laser = GameObject.Find("VerticalLaser(Clone)").transform;
        Assert.Equal(3.3f, laser.position.x, 2);
        Assert.Same(GameObject.Find("Abilities").transform, laser.parent);

        Play.Seconds(26f);
        Assert.Equal(12, Manager.abilityPoints);
        Assert.All(marks, mark => Assert.Equal(1.5f, mark.localPosition.y));
    }

    [Fact]
    public void Abilities_NothingIsCastWithNoneSelectedOrTooFewPoints()
    {
        Play.StartGameplay();
        Play.Seconds(2.05f);
        Program.Perform("click " + Play.At(3f, 0f));
        Engine.Frame();
        Program.Perform("press SpikesButton");
        Program.Perform("click " + Play.At(3f, 0f));
        Engine.Frame();
        Assert.Equal(1, Manager.abilityPoints);
        Assert.Equal(0, GameObject.Find("Abilities").transform.childCount);
    }

    [Fact]
    public void AimMarker_OnTheTopTileOfTheMouseColumn_InvisibleAboveABonfireSpikesOrTheRocket()
    {
        Play.StartGameplay();
        Program.Perform("press SpikesButton");
        Play.Seconds(8.05f);
        SpriteRenderer marker = Play.Get<GameObject>(Manager, "_aimMarkerObject").GetComponent<SpriteRenderer>();
        float x = Camera.main.transform.position.x + 4.3f;
        Program.Perform("move " + Play.At(x, 2f));
        Engine.Frame();
        Assert.True(marker.gameObject.activeSelf);
        Assert.Equal(new Vector3(Mathf.Floor(x) + 0.5f, Play.Surface(x), 0f), marker.transform.position);
        Assert.Equal(Color.red, marker.color);

        Program.Perform("click " + Play.At(x, 2f));
        Play.Seconds(0.2f);
        Assert.Equal(new Color(0, 0, 0, 0), marker.color);

        Program.Perform("move " + Play.At(0.5f, 2f));
        Engine.Frame();
        Assert.Equal(new Color(0, 0, 0, 0), marker.color);

        GameObject rocket = Play.Get<GameObject>(Links.LevelMap.GetComponent<LevelGenerator>(), "_rocketObject");
        float rx = Camera.main.transform.position.x - 3.5f;
        rocket.transform.position = new Vector3(rx, Play.Surface(rx), 0f);
        rocket.SetActive(true);
        Program.Perform("move " + Play.At(rx, 2f));
        Engine.Frame();
        Assert.Equal(new Color(0, 0, 0, 0), marker.color);
    }

    [Fact]
    public void AbilityPanel_HoverSlowsTimeAndBlocksCasting_LeavingRestoresBoth()
    {
        Play.StartGameplay();
        Program.Perform("press BallButton");
        Play.Seconds(4.05f);
        Program.Perform("enter AbilityPanel");
        Play.Seconds(0.1f);
        Assert.InRange(Time.timeScale, 0.4f, 0.8f);
        Play.Seconds(0.1f);
        Assert.Equal(0.3f, Time.timeScale);
        Assert.False(Manager.canCast);
        Assert.False(Play.Get<GameObject>(Manager, "_aimMarkerObject").activeSelf);
        Program.Perform("click " + Play.At(Camera.main.transform.position.x + 3f, 0f));
        Engine.Frame();
        Assert.Equal(2, Manager.abilityPoints);

        Program.Perform("exit AbilityPanel");
        Play.Seconds(0.2f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Manager.canCast);
    }

    [Fact]
    public void VerticalLaser_ComesDownToTheGround_DamagesPartsEveryInterval_FadesAndGoes()
    {
        CheliksAI ai = Play.Runner(out int x0, 6.1f);
        Program.Perform("press LaserButton");
        BodyPart torso = Play.Part(ai, "Torso");
        Program.Perform("click " + Play.At(x0 + 2.5f, 3f));
        Engine.Frame();
        Transform laser = GameObject.Find("VerticalLaser(Clone)").transform;
        Engine.Frame();
        Assert.Contains("[Audio] SFX_Laser: play Laser", Play.Output);
        Assert.Equal(15f - -3f, laser.localScale.y, 3);
        Play.Seconds(0.15f);
        Assert.Equal(1.5f, laser.localScale.x, 1);

        var hits = new System.Collections.Generic.List<float>();
        float hp = 120f;
        Play.Until(() =>
        {
            float now = Play.Get<float>(torso, "_hp");
            if (now < hp) hits.Add(Time.time);
            hp = now;
            return ai == null;
        }, 2f);
        Assert.Equal(2, hits.Count);
        Assert.Equal(0.1f, hits[1] - hits[0], 2);
        Assert.True(laser.GetComponent<SpriteRenderer>().color.a < 1f);
        Play.Until(() => laser == null, 1.2f);
    }

    [Fact]
    public void TileToBall_RemovesTheTopTile_RollsTurnsAtWalls_HitsAChelikOnceScaledBySize_ShrinksAndGoes()
    {
        CheliksAI ai = Play.Runner(out int x0, 4.1f);
        Play.Column(x0 + 6, -3);
        Play.Column(x0 + 11, -2);
        Program.Perform("press BallButton");
        Program.Perform("click " + Play.At(x0 + 6.5f, -2.2f));
        Engine.Frame();
        float cast = Time.time;
        Assert.False(Links.LevelMap.HasTile(new Vector3Int(x0 + 6, -3, 0)));
        Rigidbody2D ball = GameObject.Find("TileToBall(Clone)").GetComponent<Rigidbody2D>();
        Assert.Equal(new Vector2(x0 + 6.5f, -2.5f), ball.position);

        int turns = 0;
        float direction = 0f, scale = 1f;
        Play.Until(() =>
        {
            if (ball == null) return true;
            float vx = ball.linearVelocity.x;
            if (vx != 0f && direction != 0f && Mathf.Sign(vx) != direction) turns++;
            if (vx != 0f) direction = Mathf.Sign(vx);
            Assert.True(ball.transform.localScale.x <= scale);
            scale = ball.transform.localScale.x;
            return false;
        }, 6.5f);
        Assert.True(turns >= 1);
        Assert.InRange(Time.time - cast, 5.9f, 6.1f);

        string hit = Play.Output.Split('\n').Single(line => line.StartsWith("[Шар]"));
        float speed = float.Parse(hit.Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture);
        Assert.InRange(speed, 4f, 19.9f);
        int combo = ai == null ? 2 : 1;
        Assert.Contains($"[Text] ScoreText(Clone): {(int)(speed * 10f) * combo}", Play.Output);
    }

    [Fact]
    public void TileToBall_IsRefusedUnderABonfire()
    {
        Play.StartGameplay();
        Program.Perform("press BallButton");
        Play.Seconds(4.05f);
        float surface = Play.Surface(0.5f);
        Program.Perform("click " + Play.At(0.5f, surface - 0.5f));
        Play.Seconds(0.1f);
        Assert.Contains("[Абилка] Запрещено разрушать ландшафт под ракетой или костром!", Play.Output);
        Assert.True(Links.LevelMap.HasTile(new Vector3Int(0, Mathf.RoundToInt(surface) - 1, 0)));
        Assert.Null(GameObject.Find("TileToBall(Clone)"));
    }

    [Fact]
    public void Spikes_RiseOnTheSurface_DamageWhileUp_RefuseASecondCastOnTheSpot_RetractAndGo()
    {
        CheliksAI ai = Play.Runner(out int x0, 16.1f);
        Program.Perform("press SpikesButton");
        Program.Perform("click " + Play.At(x0 + 3.5f, -2f));
        Engine.Frame();
        Transform spikes = GameObject.Find("Spikes(Clone)").transform;
        Assert.Equal(new Vector3(x0 + 3.5f, -3f, 0f), spikes.position);
        Play.Seconds(0.15f);
        Assert.Equal(0f, spikes.GetChild(0).localPosition.y, 3);
        Assert.True(spikes.GetComponent<BoxCollider2D>().enabled);
        Program.Perform("click " + Play.At(x0 + 3.5f, -2f));
        Engine.Frame();
        Assert.Contains("[Абилка] В этой точке уже установлены шипы!", Play.Output);
        Assert.Equal(0, Manager.abilityPoints);

        Play.Until(() => ai == null, 2f);
        Assert.Contains("[Шипы] Конечность LegLowerR наступила на ловушку. Начинаем DoT-урон.", Play.Output);
        Play.Until(() => !spikes.GetComponent<BoxCollider2D>().enabled, 2f);
        Play.Until(() => spikes == null, 0.6f);
    }

    [Fact]
    public void Damage_ColoursThePart_PlaysTheHit_ScoresTimesCombo_FloatingTextsStackAndThePoolGrows()
    {
        Play.StartGameplay();
        var cheliks = Play.Cheliks();
        BodyPart head = Play.Part(cheliks[0], "Head");
        head.GetDamage(30f);
        Assert.Equal(new Color(1f, 0.5f, 0.5f, 1f), head.GetComponent<SpriteRenderer>().color);
        Assert.Contains("[Audio] SFX_Hit: play Hit", Play.Output);
        Assert.Equal(30, ScoreManager.CurrentScore);
        Assert.Contains("[Text] Score: 30", Play.Output);
        ScoreText floating = Object.FindFirstObjectByType<ScoreText>();
        Assert.Same(head.transform, floating.Target);
        Assert.InRange(floating.transform.position.y - head.transform.position.y, 1f, 1.1f);
        Engine.Frame();
        head.GetDamage(10f);
        Assert.Equal("40", floating.GetComponent<TMPro.TMP_Text>().text);

        TMPro.TMP_Text combo = Play.Get<TMPro.TMP_Text>(Object.FindFirstObjectByType<ScoreManager>(), "_comboText");
        cheliks[1].InjuryCritical();
        cheliks[2].InjuryCritical();
        Assert.Equal(30 + 10 + 1000 + 2000, ScoreManager.CurrentScore);
        Assert.Equal("x3", combo.text);
        Play.Seconds(1.05f);
        Assert.Equal(2, ScoreManager.CurrentCombo);
        Assert.Equal("x2", combo.text);
        Play.Seconds(1.5f);
        Assert.Equal(1, ScoreManager.CurrentCombo);
        Assert.Equal(3, ScoreManager.MaxCombo);
        Play.Seconds(1f);
        Assert.Equal(0f, combo.color.a);

        var pool = Play.Get<System.Collections.Generic.List<ScoreText>>(ScoreTextManager.Instance, "_pool");
        for (int i = 0; i < 21; i++) ScoreManager.AddScore(1, new GameObject("Target" + i).transform);
        Assert.Equal(21, pool.Count);
        Assert.All(pool, text => Assert.True(text.gameObject.activeSelf));
    }

    [Fact]
    public void Ecliptor_MarksTurn_SunFollowsPoints_ItBlinks_AndShrinksAndGrowsBackOnACast()
    {
        Play.StartGameplay();
        Ecliptor ecliptor = Play.Find<Ecliptor>("Ecliptor");
        Play.Until(() => ecliptor.enabled, 6f);
        Transform marks = Play.Find<Transform>("Marks");
        float angle = marks.localRotation.eulerAngles.z;
        Play.Seconds(1f);
        Assert.Equal((angle + 30f) % 360f, marks.localRotation.eulerAngles.z, 0);
        Assert.Equal(500f + Manager.abilityPoints / 12f * 300f, Play.Find<Light>("Sun").intensity, 1);

        Program.Perform("press BallButton");
        Program.Perform("click " + Play.At(Camera.main.transform.position.x + 4f, -1f));
        float smallest = 1f;
        Play.Until(() => (smallest = Mathf.Min(smallest, ecliptor.transform.localScale.x)) < 1f && ecliptor.transform.localScale.x == 1f, 0.6f);
        Assert.Equal(0.5f, smallest, 2);

        Transform mask = Play.Find<Transform>("BlinkMask");
        float lowest = 1f;
        Play.Until(() => (lowest = Mathf.Min(lowest, mask.localScale.y)) == 0f, 30f);
        Play.Until(() => mask.localScale.y == 1f, 1f);
    }
}
