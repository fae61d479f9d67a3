using System.Linq;
using UnityEngine;
using Xunit;

public class ChelikTests
{
    [Fact]
    public void Chelik_RunsRight_JumpsALowWall_ClimbsAHighOne_JumpsAHole()
    {
        CheliksAI ai = Play.Runner(out int x0);
        Play.Column(x0 + 3, -13);
        Play.Column(x0 + 4, -13);
        Play.Column(x0 + 7, -3);
        Play.Column(x0 + 10, -1);
        bool climbed = false, fell = false;
        Play.Until(() =>
        {
            climbed |= Play.Get<bool>(ai, "_isClimbing");
            fell |= ai.transform.position.y < -3f;
            return ai.transform.position.x > x0 + 13f;
        }, 12f);
        Assert.True(climbed);
        Assert.False(fell);
    }

    [Fact]
    public void Chelik_TwoLegInjuriesSlowItAfterAStopAndMakeJumpsFailAtTheSetChance()
    {
        CheliksAI ai = Play.Runner(out int x0);
        Play.Part(ai, "LegLowerL").GetDamage(1000f);
        Play.Part(ai, "LegLowerR").GetDamage(1000f);
        Assert.Equal(2, Play.Get<int>(ai, "_injuredLegSegments"));
        ai.Set("_jumpFailChanceTwoInjuries", 100f);
        Play.Column(x0 + 3, -3);
        bool jumped = false, climbed = false;
        float fastest = 0f;
        Play.Until(() =>
        {
            var rb = ai.GetComponent<Rigidbody2D>();
            jumped |= !climbed && rb.linearVelocity.y > 5f;
            climbed |= Play.Get<bool>(ai, "_isClimbing");
            if (ai.transform.position.x > x0 + 4.5f) fastest = Mathf.Max(fastest, rb.linearVelocity.x);
            return ai.transform.position.x > x0 + 10f;
        }, 15f);
        Assert.False(jumped);
        Assert.True(climbed);
        Assert.InRange(fastest, 1.1f, 1.45f);
    }

    [Fact]
    public void Chelik_GetsUnstuckFromALowObstacle()
    {
        CheliksAI ai = Play.Runner(out int x0);
        var block = new GameObject("Block");
        block.AddComponent<BoxCollider2D>().size = new Vector2(1f, 0.5f);
        block.transform.position = new Vector3(x0 + 3.5f, -2.75f, 0f);
        Play.Until(() => ai.GetComponent<Rigidbody2D>().linearVelocity.x == 0f, 3f);
        float stopped = Time.time;
        Play.Until(() => ai.transform.position.x > x0 + 5f, 5f);
        Assert.True(Time.time - stopped > 1f);
    }

    [Fact]
    public void Chelik_DiesWhenTheHeadBreaks_PartsGoToTheGarbageAndFlyApart()
    {
        CheliksAI ai = Play.Runner(out _);
        var parts = ai.transform.Cast<Transform>().Where(t => t.GetComponent<BodyPart>() != null).ToList();
        Play.Part(ai, "Head").GetDamage(1000f);
        Assert.False(ai.enabled);
        Play.Seconds(0.1f);
        Assert.True(ai == null);
        Assert.Contains("[Audio] SFX_Death: play Death", Play.Output);
        Assert.All(parts, part =>
        {
            Assert.Equal(LayerMask.NameToLayer("Garbage"), part.gameObject.layer);
            Assert.Same(Links.GarbageContainer, part.parent);
            Assert.Null(part.GetComponent<BodyPart>());
            Assert.False(part.GetComponent<Collider2D>().isTrigger);
            Assert.Equal(RigidbodyType2D.Dynamic, part.GetComponent<Rigidbody2D>().bodyType);
        });
        Assert.True(parts.Select(p => p.GetComponent<Rigidbody2D>().linearVelocity.x).Distinct().Count() > 5);
        Play.Seconds(1f);
        Assert.Null(GameObject.Find("SFX_Death"));
    }
}
