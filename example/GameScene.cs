/*
 * Builds the Game scene in code, object by object, and wires each script to what it needs through
 * chained Set calls, which return the component so it can be stored or chained further. Reusable
 * pieces (chelik, bonfire, the three abilities, the ability mark, the score text) are built once
 * by the helper methods, passed through Prefab and handed to their spawner or manager. Creation
 * order follows dependencies: the rocket exists before the level generator gets it, the marks
 * container before both AbilitiesManager and Ecliptor, and every panel before GameSceneManager,
 * which is built last.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using TMPro;

// The "Game" scene and its prefabs (chelik, bonfire, the three abilities, the ability mark, the score text).
// Values are chosen so that a run plays out in a few minutes of game time.
public static partial class Scenes
{
    private static void BuildGame()
    {
        // GetMask yields a bit mask used as a raycast filter (spawner, chelik AI, laser, ball),
        // while NameToLayer below yields a layer index for GameObject.layer; the two are not
        // interchangeable.
        int ground = LayerMask.GetMask("Ground");
        var camera = MainCamera(6f);
        camera.AddComponent<CameraController>();
        int ignoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
        // As a child of the camera, the trigger box and CheliksInvoker move with the view; on the
        // Ignore Raycast layer it stays out of raycasts that use the default layer mask.
        var playArea = Child("PlayArea", camera.transform, 0f, 0f);
        playArea.layer = ignoreRaycast;
        Box(playArea, 21.4f, 12f, 0f, 0f, true);
        playArea.AddComponent<CheliksInvoker>();
        var fadeFilter = Sprite("FadeFilter", camera.transform, Color.black);
        fadeFilter.transform.localPosition = new Vector3(0f, 0f, 1f);
        Audio();

        // The 2 x 4 body collider has offset y = 2, so it spans y 0..4 above the pivot; the
        // boarding trigger is 3 wide, half a unit wider on each side, over the same height.
        var rocket = new GameObject("Rocket");
        rocket.AddComponent<SpriteRenderer>();
        Box(rocket, 2f, 4f, 0f, 2f, false);
        rocket.AddComponent<Rocket>();
        var boarding = Child("Boarding", rocket.transform, 0f, 0f);
        Box(boarding, 3f, 4f, 0f, 2f, true);
        boarding.AddComponent<AddChelikTrigger>();
        // Left inactive, so Rocket.Awake, which sets Instance and zeroes cheliksInside, is
        // deferred until the object is activated; it goes to the level generator as _rocketObject.
        rocket.SetActive(false);

        // On the Ground layer, so the ground bit mask matches this tilemap's TilemapCollider2D.
        var levelMap = new GameObject("LevelMap") { layer = LayerMask.NameToLayer("Ground") };
        levelMap.AddComponent<Tilemap>();
        levelMap.AddComponent<TilemapCollider2D>();
        // The NoisePattern instance keeps its default frequency of 0.1.
        levelMap.AddComponent<LevelGenerator>()
            .Set("_noisePattern", ScriptableObject.CreateInstance<NoisePattern>())
            .Set("_levelLength", 150)
            .Set("_noiseHeightMultiplier", 6f)
            .Set("_levelStartY", -7)
            .Set("_levelTile", ScriptableObject.CreateInstance<Tile>())
            .Set("_bufferLeft", 80)
            .Set("_rocketObject", rocket);
        var garbage = new GameObject("Garbage");
        new GameObject("Links").AddComponent<Links>().Set("_garbageContainer", garbage.transform).Set("_levelMap", levelMap.GetComponent<Tilemap>());

        new GameObject("CheliksSpawner").AddComponent<CheliksSpawner>()
            .Set("_chelikPrefab", Prefab(Chelik()))
            .Set("_bonfirePrefab", Prefab(Bonfire(null, Vector3.zero)))
            .Set("_groundLayer", (LayerMask)ground);

        // Attractor and GarbageCollector are children at the storm's origin, so they travel with
        // it, and both are triggers on Ignore Raycast. The collector is 3 wide and 40 tall,
        // covering y -22..18 around the start height of -2.
        var storm = new GameObject("Storm");
        storm.transform.position = new Vector3(-16f, -2f, 0f);
        var attractor = Child("Attractor", storm.transform, 0f, 0f);
        attractor.layer = ignoreRaycast;
        // The circle trigger of radius 5 is kept in pull and also handed to Storm as
        // _attractorCollider.
        var pull = attractor.AddComponent<CircleCollider2D>();
        pull.isTrigger = true;
        pull.radius = 5f;
        attractor.AddComponent<StormAttractor>();
        var collector = Child("GarbageCollector", storm.transform, 0f, 0f);
        collector.layer = ignoreRaycast;
        Box(collector, 3f, 40f, 0f, 0f, true);
        collector.AddComponent<GarbageCollector>();
        var stormScript = storm.AddComponent<Storm>()
            .Set("_moveSpeed", 1f)
            .Set("_ps", storm.AddComponent<ParticleSystem>())
            .Set("_attractorCollider", pull);
        // Storm starts disabled, so its Update does not run until it is enabled; GameSceneManager
        // receives it as _storm.
        stormScript.enabled = false;

        // Child always sets z to 0, so the next line repeats x and y and puts the ecliptor 10
        // units ahead of the camera.
        var ecliptor = Child("Ecliptor", camera.transform, 0f, 3.5f);
        ecliptor.transform.localPosition = new Vector3(0f, 3.5f, 10f);
        ecliptor.AddComponent<SpriteRenderer>();
        ecliptor.AddComponent<Animator>().enabled = false;
        var marks = Child("Marks", ecliptor.transform, 0f, 0f);
        var blinkMask = Child("BlinkMask", ecliptor.transform, 0f, 0f);
        // The same Light goes to both Ecliptor and GameSceneManager as _sun.
        var sun = new GameObject("Sun").AddComponent<Light>();
        sun.intensity = 800f;

        var abilities = new GameObject("AbilitiesManager").AddComponent<AbilitiesManager>();
        var aimMarker = Sprite("AimMarker", null, Color.red).gameObject;
        aimMarker.SetActive(false);
        // Laser, Ball and Spikes with costs 3, 2 and 4; the three buttons below use the same
        // order. AbilityPrefab takes each root's Ability component, so each ability script must
        // derive from Ability, or Prefab gets null and throws.
        abilities.Set("Abilities", new[] { AbilityPrefab(Laser(ground)), AbilityPrefab(Ball(ground)), AbilityPrefab(Spikes()) })
            .Set("_abilitiesContainer", new GameObject("Abilities").transform)
            .Set("_abilityMarkPrefab", Prefab(Mark()).transform)
            .Set("_abilityMarksContainer", marks.transform)
            .Set("_aimMarkerObject", aimMarker);
        ecliptor.AddComponent<Ecliptor>()
            .Set("_abilityMarksContainer", marks.transform)
            .Set("_abilitiesManager", abilities)
            .Set("_blinkMask", blinkMask.transform)
            .Set("_sun", sun);

        var gameCanvas = Ui("GameCanvas", null);
        gameCanvas.AddComponent<Canvas>();
        gameCanvas.AddComponent<CanvasGroup>();
        new GameObject("ScoreManager").AddComponent<ScoreManager>()
            .Set("_scoreText", Text("Score", gameCanvas.transform))
            .Set("_comboText", Text("Combo", gameCanvas.transform));
        new GameObject("ScoreTextManager").AddComponent<ScoreTextManager>().Set("_textPrefab", Prefab(ScoreTextPrefab()).GetComponent<ScoreText>());

        var uiCanvas = Ui("UICanvas", null);
        uiCanvas.AddComponent<Canvas>();
        var abilityPanel = Ui("AbilityPanel", uiCanvas.transform);
        abilityPanel.AddComponent<AbilityPanelControlls>();
        AbilityButton("LaserButton", abilityPanel.transform, AbilitiesManager.AbilityType.VerticalLaser);
        AbilityButton("BallButton", abilityPanel.transform, AbilitiesManager.AbilityType.TileToBall);
        AbilityButton("SpikesButton", abilityPanel.transform, AbilitiesManager.AbilityType.Spikes);

        var progressBar = Ui("ProgressBar", uiCanvas.transform);
        var track = Ui("Track", progressBar.transform);
        ((RectTransform)track.transform).sizeDelta = new Vector2(600f, 20f);
        var progress = progressBar.AddComponent<LevelProgressBar>()
            .Set("_mainProgressBar", Ui("Progress", progressBar.transform).AddComponent<UnityEngine.UI.Slider>())
            .Set("_stormIconRect", Ui("StormIcon", progressBar.transform).transform)
            .Set("_ecliptorIconRect", Ui("CameraIcon", progressBar.transform).transform)
            .Set("_rocketIconRect", Ui("RocketIcon", progressBar.transform).transform)
            .Set("_barTrackRect", track.transform);

        var credits = Ui("Credits", uiCanvas.transform);
        ((RectTransform)credits.transform).sizeDelta = new Vector2(1920f, 1080f);
        var creditsText = Text("CreditsText", credits.transform);
        creditsText.text = "ECLIPTOR\n\nИгра и код: команда Ecliptor\n\nСпасибо за игру!";
        ((RectTransform)creditsText.transform).sizeDelta = new Vector2(800f, 1200f);
        var creditsControls = credits.AddComponent<CreditsControls>()
            .Set("_bgCanvasGroup", credits.AddComponent<CanvasGroup>())
            .Set("_creditsTextRect", creditsText.transform)
            .Set("_scrollSpeed", 200f);
        // The Button covers the whole credits panel, so a press anywhere on it calls
        // FastForwardCredits. The cast to UnityAction turns the method group into a Delegate, and
        // the listener is stored as target and method name.
        credits.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener((UnityAction)creditsControls.FastForwardCredits);

        var results = Ui("Results", uiCanvas.transform);
        var resultsPanel = results.AddComponent<ResultsPanelControls>()
            .Set("_titleText", Text("Title", results.transform))
            .Set("_descriptionText", Text("Description", results.transform))
            .Set("_rawScoreText", Text("RawScore", results.transform))
            .Set("_maxComboText", Text("MaxCombo", results.transform))
            .Set("_rocketStatusText", Text("RocketStatus", results.transform))
            .Set("_humansEscapedText", Text("HumansEscaped", results.transform))
            .Set("_finalScoreText", Text("FinalScore", results.transform));
        // Set separately because ButtonTo needs resultsPanel, which exists only after the chain
        // above.
        resultsPanel.Set("_menuButton", ButtonTo("MenuButton", results.transform, resultsPanel.BackToMenuBtnClick));

        new GameObject("GameSceneManager").AddComponent<GameSceneManager>()
            .Set("_fadeFilter", fadeFilter)
            .Set("_ecliptor", ecliptor.GetComponent<Ecliptor>())
            .Set("_sun", sun)
            .Set("_storm", stormScript)
            .Set("_creditsControls", creditsControls)
            .Set("_resultsPanel", resultsPanel)
            .Set("_gameCanvas", gameCanvas.GetComponent<Canvas>())
            .Set("_abilitiesPanel", abilityPanel)
            .Set("_levelProgressBar", progress);
    }

    /// <summary>
    /// The root gets gravity scale 3 and a 0.5 x 1 capsule spanning x ±0.25 and y ±0.5; its
    /// Animator and CheliksAI start disabled.
    /// </summary>
    private static GameObject Chelik()
    {
        var chelik = new GameObject("Chelik");
        var body = chelik.AddComponent<Rigidbody2D>();
        body.gravityScale = 3f;
        chelik.AddComponent<CapsuleCollider2D>().size = new Vector2(0.5f, 1f);
        chelik.AddComponent<Animator>().enabled = false;
        var ai = chelik.AddComponent<CheliksAI>();
        ai.enabled = false;
        var death = Clip("Death", 1f);
        var hit = Clip("Hit", 0.3f);
        // One body segment: a trigger box with a SpriteRenderer and a BodyPart holding hp, the
        // shared hit clip and a gradient from red at 0 to white at 1, opaque at both ends. A
        // segment given a handler calls it when broken; with null it calls ai.InjuryCritical with
        // the fixed argument true.
        GameObject Part(string name, float x, float y, float w, float h, float hp, UnityAction injury)
        {
            var part = Child(name, chelik.transform, x, y);
            part.AddComponent<SpriteRenderer>();
            Box(part, w, h, 0f, 0f, true);
            var bodyPart = part.AddComponent<BodyPart>().Set("_hp", hp).Set("_damaged", hit);
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.red, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            bodyPart.Set("_gradient", gradient);
            if (injury != null) bodyPart.OnBroken.AddPersistentListener(injury);
            else bodyPart.OnBroken.AddPersistentListener((UnityAction<bool>)ai.InjuryCritical, true);
            return part;
        }
        // Head 60 hp, torso 120, each limb segment 50. The boxes fit inside the capsule: the head
        // spans y 0.2..0.5 (0.35 ± 0.15), each lower leg y -0.49..-0.33 (-0.41 ± 0.08).
        var segments = new[]
        {
            Part("Head", 0f, 0.35f, 0.3f, 0.3f, 60f, null),
            Part("Torso", 0f, 0.02f, 0.3f, 0.36f, 120f, null),
            Part("ArmUpperL", -0.2f, 0.1f, 0.1f, 0.2f, 50f, ai.InjuryArmSegment),
            Part("ArmLowerL", -0.2f, -0.1f, 0.1f, 0.2f, 50f, ai.InjuryArmSegment),
            Part("ArmUpperR", 0.2f, 0.1f, 0.1f, 0.2f, 50f, ai.InjuryArmSegment),
            Part("ArmLowerR", 0.2f, -0.1f, 0.1f, 0.2f, 50f, ai.InjuryArmSegment),
            Part("LegUpperL", -0.08f, -0.25f, 0.12f, 0.16f, 50f, ai.InjuryLegSegment),
            Part("LegLowerL", -0.08f, -0.41f, 0.12f, 0.16f, 50f, ai.InjuryLegSegment),
            Part("LegUpperR", 0.08f, -0.25f, 0.12f, 0.16f, 50f, ai.InjuryLegSegment),
            Part("LegLowerR", 0.08f, -0.41f, 0.12f, 0.16f, 50f, ai.InjuryLegSegment),
        };
        // The wall pivot sits at x 0.25, the capsule's right edge, at head height; the ground
        // pivot at y -0.45, just above the bottom; the holes pivot 0.6 ahead at foot level.
        ai.Set("_acceleration", 500f)
            .Set("_jumpPowerRight", 3f)
            .Set("_wallPivot", Child("WallPivot", chelik.transform, 0.25f, 0.35f).transform)
            .Set("_groundPivot", Child("GroundPivot", chelik.transform, 0f, -0.45f).transform)
            .Set("_holesPivot", Child("HolesPivot", chelik.transform, 0.6f, -0.45f).transform)
            .Set("_bodySegments", segments)
            .Set("_deathSound", death)
            .Set("_raycastFilter", (LayerMask)LayerMask.GetMask("Ground"));
        return chelik;
    }

    private static GameObject Laser(int ground)
    {
        var laser = new GameObject("VerticalLaser");
        laser.AddComponent<SpriteRenderer>();
        Box(laser, 1f, 1f, 0f, 0f, true);
        laser.AddComponent<VerticalLaser>()
            .Set("_cost", 3)
            .Set("_damage", 300f)
            .Set("_maxRayLength", 30f)
            .Set("_castSound", Clip("Laser", 1f))
            .Set("_groundLayer", (LayerMask)ground);
        return laser;
    }

    /// <summary>
    /// Unlike the other abilities it gets no Box: it has its own Rigidbody2D and a CircleCollider2D
    /// of default size.
    /// </summary>
    private static GameObject Ball(int ground)
    {
        var ball = new GameObject("TileToBall");
        ball.AddComponent<SpriteRenderer>();
        ball.AddComponent<Rigidbody2D>();
        ball.AddComponent<CircleCollider2D>();
        ball.AddComponent<TileToBall>()
            .Set("_cost", 2)
            .Set("_damage", 200f)
            .Set("_groundLayer", (LayerMask)ground);
        return ball;
    }

    private static GameObject Spikes()
    {
        var spikes = new GameObject("Spikes");
        // The box is offset 0.5 up, so it spans y 0..1, while the spike visuals sit below at y -1
        // and x -0.3, 0 and 0.3 (from -0.3 + 0.3 * i).
        Box(spikes, 1f, 1f, 0f, 0.5f, true);
        var visuals = new Transform[3];
        for (int i = 0; i < visuals.Length; i++)
        {
            visuals[i] = Child("Spike" + (i + 1), spikes.transform, -0.3f + 0.3f * i, -1f).transform;
            visuals[i].gameObject.AddComponent<SpriteRenderer>();
        }
        spikes.AddComponent<SpikesAbility>()
            .Set("_cost", 4)
            .Set("_damage", 300f)
            .Set("_spikeVisuals", visuals);
        return spikes;
    }

    private static GameObject Mark()
    {
        var mark = new GameObject("AbilityMark");
        Sprite("Visual", mark.transform, Color.white);
        return mark;
    }

    private static GameObject ScoreTextPrefab()
    {
        var go = new GameObject("ScoreText");
        go.AddComponent<ScoreText>().Set("_text", go.AddComponent<TextMeshPro>());
        return go;
    }

    private static void AbilityButton(string name, Transform panel, AbilitiesManager.AbilityType type)
    {
        var button = Ui(name, panel);
        button.AddComponent<UnityEngine.UI.Button>();
        var selected = Ui(name + "Selected", button.transform);
        selected.SetActive(false);
        button.AddComponent<AbilityButton>()
            .Set("_associatedAbility", type)
            .Set("_costText", Text(name + "Cost", button.transform))
            .Set("_selectedMark", selected);
    }

    /// <summary>
    /// Accepts a GameObject or a Component: the double cast reaches a component's gameObject, and
    /// any other Object type throws InvalidCastException. Returns root itself so calls can chain.
    /// </summary>
    private static T Prefab<T>(T root) where T : Object
    {
        Engine.MakePrefab(root as GameObject ?? ((Component)(Object)root).gameObject);
        return root;
    }

    private static Ability AbilityPrefab(GameObject ability) => Prefab(ability.GetComponent<Ability>());

    private static GameObject Child(string name, Transform parent, float x, float y)
    {
        var go = new GameObject(name);
        // With worldPositionStays false the position set next is relative to the parent; z is
        // always 0.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    private static void Box(GameObject go, float width, float height, float offsetX, float offsetY, bool trigger)
    {
        // Adds a new collider on each call, so two calls on one object give two colliders.
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.offset = new Vector2(offsetX, offsetY);
        box.isTrigger = trigger;
    }
}
