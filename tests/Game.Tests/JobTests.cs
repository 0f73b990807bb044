/*
 * Runs the tutorial scene end to end, starting each test from the fresh scene that SceneTest's
 * constructor builds and steps one frame. Each test drives the scene with clicks, keys, drags and
 * scrolls through Host and Input, waits in simulated time, and checks components, animator states,
 * UI and the current quest. Click and WalkTo take ground x and z, while ClickScreen and MoveMouse
 * take screen coordinates. A UI panel counts as shown while its element lacks the closed class.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

public class JobTests : SceneTest
{
    static VisualElement GameUI => Find<UIDocument>("UI/Game UI").rootVisualElement;
    static string DevHud => Find<UIDocument>("UI/DEV UI").rootVisualElement.Q<Label>("infotext").text;
    /// <summary>
    /// Q returns null when no element has this name, so a wrong name throws here instead of reading
    /// as hidden.
    /// </summary>
    static bool Shows(string element) => !GameUI.Q<VisualElement>(element).ClassListContains("closed");
    static bool Playing(string animation, Animator animator) => animator.GetCurrentAnimatorStateInfo(0).IsName(animation);

    [Fact]
    public void ClickToMoveWalksToTheGroundPointWithTheMarker()
    {
        var animator = Player.GetComponentInChildren<Animator>();
        // The marker lands at the clicked point raised 0.03 on y.
        Host.Click(47f, 48f);
        var marker = GameObject.Find("Click Marker(Clone)");
        Assert.Equal(new Vector3(47f, 0.03f, 48f), marker.transform.position);
        Host.Frame();
        Assert.True(Player.GetComponent<PlayerMovement>().IsMoving());
        Assert.True(Playing("Run", animator));

        WalkTo(47f, 48f);
        Assert.True(Playing("Idle", animator));
        Host.Wait(2f);
        Assert.False(animator.IsInTransition(0));
        Assert.Null(GameObject.Find("Click Marker(Clone)"));
    }

    [Fact]
    public void ClicksOverAVisiblePanelOrOffTheGroundAreIgnoredAndHoldingRepaths()
    {
        Utils.ShowPanel(PanelType.Dialog);
        // Both clicks must be ignored, the first while the dialog is shown, so the player stays at
        // the start point (50, 0, 50).
        Host.Click(50f, 52f);
        Host.Click(150f, 50f);
        Host.Wait(0.5f);
        Assert.Equal(new Vector3(50f, 0f, 50f), Player.transform.position);

        Utils.HidePanel(PanelType.Dialog);
        // Holding button 0 and moving the cursor alone must send the player to the new point, with
        // no new click.
        Input.MoveMouse(Camera.main.WorldToScreenPoint(new Vector3(56f, 0f, 50f)));
        Input.HoldButton(0);
        Host.Wait(0.5f);
        Assert.False(Player.GetComponentInChildren<Animator>().IsInTransition(0));
        Input.MoveMouse(Camera.main.WorldToScreenPoint(new Vector3(50f, 0f, 46f)));
        Assert.True(Host.WaitUntil(() => Player.transform.position == new Vector3(50f, 0f, 46f), 5f));
    }

    [Fact]
    public void DevHudNamesTheDominantGroundLayerUnderTheFeet()
    {
        WalkTo(56f, 57f);
        Assert.Contains("Current: Flowers", DevHud);
        WalkTo(44f, 57f);
        Assert.Contains("Current: Grass", DevHud);
    }

    [Fact]
    public void SamplerBlendsNearestOrBilinearAndNormalises()
    {
        // Painted before the sampler caches the map on its first frames.
        TutorialScene.Build();
        var data = Find<Terrain>("Map").terrainData;
        // Paints one alphamap sample at x 2, y 3 with layer weights 0.2, 0.6 and 0, summing to
        // 0.8.
        data.SetAlphamaps(2, 3, new float[,,] { { { 0.2f, 0.6f, 0f } } });
        Host.Wait(0.1f);
        var sampler = Find<TerrainTextureSampler>("Map");

        // That sample is read back at world (10, 15) and divided by its sum: 0.2 / 0.8 = 0.25 and
        // 0.6 / 0.8 = 0.75.
        Assert.Equal(new[] { 0.25f, 0.75f, 0f }, sampler.GetWeightsAt(new Vector3(10f, 0f, 15f)));
        // Bilinear sampling at (52.5, 57.5) gives an even blend of layers 1 and 2.
        Assert.Equal(new[] { 0f, 0.5f, 0.5f }, sampler.GetWeightsAt(new Vector3(52.5f, 0f, 57.5f)));
        Assert.Equal("Flowers", sampler.GetDominantTerrainLayer(new Vector3(57.5f, 0f, 57.5f)).name);
        sampler.useBilinearSampling = false;
        Assert.Equal(new[] { 0f, 1f, 0f }, sampler.GetWeightsAt(new Vector3(52.5f, 0f, 50f)));
        Assert.Equal(1, sampler.GetDominantTextureIndex(new Vector3(52.5f, 0f, 57.5f)));
    }

    [Fact]
    public void SpaceSpendsTheLoveBarOnAGlowThatFadesOut()
    {
        var glow = Player.GetComponent<PlayerGlowControl>();
        var light = Player.GetComponentInChildren<Light>();
        // The bar's width is a percent Length equal to the bar value, 100 when full.
        Assert.Equal(100f, GameUI.Q<VisualElement>("bar-value").style.width.value.value);
        // One Space costs 10, and the width follows at once.
        Host.Press("Space");
        Assert.Equal(90f, Player.GetLovebarValue());
        Assert.Equal(90f, GameUI.Q<VisualElement>("bar-value").style.width.value.value);
        Assert.True(glow.isGlowing && light.enabled && light.intensity > 2f);
        Assert.True(Find<AudioSource>("Player/Voice").isPlaying);

        // A second Space while glowing costs nothing; 6.6 seconds later the glow and the light are
        // off.
        Host.Press("Space");
        Assert.Equal(90f, Player.GetLovebarValue());
        Host.Wait(6.6f);
        Assert.False(glow.isGlowing || light.enabled);

        // With the bar emptied through its private field, Space starts no glow and the value stays
        // at 0.
        TutorialScene.Set(Player, "lovebarValue", 0f);
        Host.Press("Space");
        Assert.False(glow.isGlowing);
        Assert.Equal(0f, Player.GetLovebarValue());
    }

    [Fact]
    public void FlowerFieldRefillsTheBarWhileInside()
    {
        // Spending 10 first makes the refill from 90 to 100 within 1.5 seconds observable.
        Host.Press("Space");
        var aura = Player.GetComponentInChildren<ParticleSystem>();
        WalkTo(56f, 57f);
        Assert.True(aura.isPlaying);
        Host.Wait(1.5f);
        Assert.Equal(100f, Player.GetLovebarValue());
        WalkTo(56f, 62f);
        Assert.False(aura.isPlaying);
    }

    [Fact]
    public void PickingUpAddsTheItemToTheInventoryAndRemovesThePickable()
    {
        var pickable = GameObject.Find("Flower Pick 1");
        WalkTo(44f, 46f);
        Assert.Equal("flower", Player.GetInventory().Single().ID);
        Assert.True(Shows("inventory-panel"));
        Assert.True(pickable.GetComponent<AudioSource>().isPlaying);
        Assert.NotNull(GameObject.Find("Pick Burst(Clone)"));
        Assert.False(pickable.GetComponent<Collider>().enabled);
        Host.Wait(1.6f);
        // Compared with == rather than Assert.Null: a destroyed Unity object keeps a live
        // reference and equals null only through UnityEngine.Object's overloaded operator.
        Assert.True(pickable == null);
        Assert.Null(GameObject.Find("Pick Burst(Clone)"));

        WalkTo(47f, 45f);
        // The second flower stacks: one slot named flower whose count label reads 2.
        var slot = GameUI.Q<VisualElement>("inventory-panel").Children().Single();
        Assert.Equal(("flower", "2"), (slot.name, slot.Q<Label>("item-count").text));
        Assert.True(Host.WaitUntil(() => !Shows("inventory-panel"), 5f));
    }

    [Fact]
    public void ReadingTheSignShowsTheTutorialDialogAndNothingNearWarns()
    {
        // E with nothing in reach writes this warning to the console, which Logged captures.
        Assert.Contains("Nothing to interact with!", Logged(() => Host.Press("E")));
        Assert.True(Host.WaitUntil(() => CurrentQuest.Id == "tut-02", 5f));
        WalkTo(56f, 50f);
        Assert.True(GameObject.Find("Placa Tut/Panel").activeSelf);
        Host.Press("E");
        Assert.True(Player.HasInteractedWith("placa-tut"));
        Assert.True(Shows("dialog-panel"));
        Assert.StartsWith("Bem-vindo ao tutorial!", GameUI.Q<Label>("dialog-text").text);

        // The screen click at (880, 310) closes the dialog.
        Host.ClickScreen(880f, 310f);
        Assert.False(Shows("dialog-panel"));
    }

    [Fact]
    public void TalkingToTheNpcPlaysItsVoiceAndShowsItsLineToThePlayerOnly()
    {
        var panel = GameObject.Find("Cat NPC").transform.Find("InteractPanel").gameObject;
        // A Rigidbody with a collider standing at (40, 0, 61) for three seconds must leave the
        // prompt off; only the player opens it.
        var stray = new GameObject("Stray");
        stray.AddComponent<Rigidbody>();
        stray.AddComponent<BoxCollider>();
        stray.transform.position = new Vector3(40f, 0f, 61f);
        Host.Wait(3f);
        Assert.False(panel.activeSelf);

        WalkTo(40f, 60f);
        Assert.True(panel.activeSelf);
        Host.Press("E");
        Assert.True(Find<AudioSource>("Cat NPC").isPlaying);
        Assert.Equal("Miau! Bem-vinda à Vila dos Gatos.", GameUI.Q<Label>("dialog-text").text);
        Assert.True(Shows("dialog-panel"));
    }

    [Fact]
    public void TutorialRunsItsQuestsInOrder()
    {
        var game = Find<GameControl>("Game");
        var soundtrack = Find<AudioSource>("Game/Soundtrack Player");
        Assert.Equal("tut-01", CurrentQuest.Id);
        // The soundtrack drops to 0.2 at start, and tut-01 gives way to tut-02 by itself.
        Assert.True(Host.WaitUntil(() => soundtrack.volume == 0.2f, 1f));
        Assert.True(Host.WaitUntil(() => CurrentQuest.Id == "tut-02", 5f));

        WalkTo(56f, 50f);
        Assert.Equal("tut-03", CurrentQuest.Id);
        Host.Press("E");
        Assert.Equal("tut-04", CurrentQuest.Id);
        // A second E with the dialog open does not advance; closing it and then a camera drag
        // reach tut-05, and a scroll reaches tut-06.
        Host.Press("E");
        Assert.Equal("tut-04", CurrentQuest.Id);
        Host.ClickScreen(880f, 310f);
        Host.Drag(50f);
        Assert.Equal("tut-05", CurrentQuest.Id);
        Host.Scroll(1f);
        Assert.Equal("tut-06", CurrentQuest.Id);

        WalkTo(45f, 53f);
        Assert.Equal("tut-07", CurrentQuest.Id);
        Assert.True(Host.WaitUntil(() => CurrentQuest.Id == "tut-08", 5f));
        Assert.Equal(0f, Find<Light>("Game/Lights/Sun").intensity);
        WalkTo(44f, 46f);
        Assert.Equal("tut-08", CurrentQuest.Id);
        Host.Press("Space");
        Assert.Equal("tut-09", CurrentQuest.Id);
        Host.Press("Space");
        Assert.Equal("tut-10", CurrentQuest.Id);

        WalkTo(56f, 57f);
        // The flower field leads to tut-11 and completion; the soundtrack then returns to 0.8 and
        // changes clip.
        Assert.True(Host.WaitUntil(() => CurrentQuest.Id == "tut-11", 5f));
        Assert.True(Host.WaitUntil(() => CurrentQuest.Status == QuestStatus.Completed, 5f));
        Assert.True(Host.WaitUntil(() => soundtrack.volume == 0.8f, 1f));
        Assert.True(Host.WaitUntil(() => soundtrack.clip.name == "Soundtrack 2", 8f));
    }

    [Fact]
    public void CameraTurnsAndZoomsWithinItsRange()
    {
        var control = Find<CameraControl>("Dolly");
        int rotations = 0, zooms = 0;
        control.OnCameraRotate += () => rotations++;
        control.OnCameraZoom += () => zooms++;
        // A drag of 100 raises ten rotate events and turns the dolly's forward to x 0.5.
        Host.Drag(100f);
        Assert.Equal(10, rotations);
        Assert.Equal(0.5f, control.transform.forward.x, 3);

        var camera = Camera.main.transform;
        Host.Scroll(5f);
        // The camera starts 14 × 1.41421 ≈ 19.80 from its parent, and a scroll of 5 brings it to
        // about 14.80.
        Assert.Equal(14f * 1.41421f - 5f, camera.localPosition.magnitude, 3);
        // Distance is clamped to between 4 and 30, yet each of the three scrolls raises one zoom
        // event, clamped or not.
        Host.Scroll(100f);
        Assert.Equal(4f, camera.localPosition.magnitude, 3);
        Host.Scroll(-100f);
        Assert.Equal(30f, camera.localPosition.magnitude, 3);
        Assert.Equal(3, zooms);
    }

    [Fact]
    public void UtilsShowHideTogglePeekAndReadPointerAndKeys()
    {
        Utils.TogglePanel(PanelType.Help);
        Assert.True(Shows("help-panel"));
        Utils.TogglePanel(PanelType.Help);
        Assert.False(Shows("help-panel"));
        _ = Utils.PeakPanel(PanelType.Menu, 0);
        Assert.True(Shows("menu-panel"));
        Assert.True(Host.WaitUntil(() => !Shows("menu-panel"), 3f));

        Utils.DEVHUDLog("hello");
        Assert.Equal("hello", DevHud);
        var gameUI = Find<UIDocument>("UI/Game UI");
        // The pointer at (50, 670) is over Game UI and at (640, 360) is not, until the dialog is
        // shown under it.
        Input.MoveMouse(new Vector2(50f, 670f));
        Assert.True(Utils.IsPointerOverUI(gameUI));
        Input.MoveMouse(new Vector2(640f, 360f));
        Assert.False(Utils.IsPointerOverUI(gameUI));
        Utils.ShowPanel(PanelType.Dialog);
        Assert.True(Utils.IsPointerOverUI(gameUI));

        Assert.Equal(KeyCode.None, Utils.GetCurrentKeyDown());
        // With E and then Space pressed, Space is reported.
        Input.PressKey(KeyCode.E);
        Input.PressKey(KeyCode.Space);
        Assert.Equal(KeyCode.Space, Utils.GetCurrentKeyDown());
    }

    [Fact]
    public void LightManagerSetsTheSunForTheTimeOfDay()
    {
        var manager = Find<LightManager>("Game/Lights");
        var sun = Find<Light>("Game/Lights/Sun");
        // At 720 the sun is at full intensity and points straight down; at 480 it is at half, and
        // at 1150 it is off.
        manager.SetTimeOfDay(720);
        Assert.Equal(1f, sun.intensity, 3);
        Assert.Equal(-1f, sun.transform.forward.y, 3);
        manager.SetTimeOfDay(480);
        Assert.Equal(0.5f, sun.intensity, 3);
        manager.SetTimeOfDay(1150);
        Assert.Equal(0f, sun.intensity);
    }

    [Fact]
    public void CampfireFlickersWigglesAndGoesOutAtZero()
    {
        var fire = Find<FireLightControl>("Campfire");
        var light = Find<Light>("Campfire/Fire Light");
        var seen = Enumerable.Range(0, 60).Select(_ =>
        {
            Host.Frame();
            return (light.intensity, light.transform.localPosition, light.color);
        }).ToArray();
        // Over sixty frames the intensity stays within 1.2 ± 0.3, the light within 0.035 of local
        // (0, 1, 0), and green between 0.45 and 0.9 at full red.
        Assert.All(seen, s => Assert.InRange(s.intensity, 1.2f - 0.3f, 1.2f + 0.3f));
        Assert.All(seen, s => Assert.InRange((s.localPosition - Vector3.up).magnitude, 0f, 0.035f));
        Assert.All(seen, s => Assert.True(s.color.r == 1f && s.color.g >= 0.45f && s.color.g <= 0.9f));
        // More than 30 distinct intensities in 60 frames show the flicker changes on most frames.
        Assert.True(seen.Select(s => s.intensity).Distinct().Count() > 30);

        fire.SetIntensity(0f);
        Host.Frame();
        Assert.False(light.enabled);
    }

    [Fact]
    public void BillboardTurnsToTheCamera()
    {
        var panel = GameObject.Find("Cat NPC").transform.Find("InteractPanel");
        panel.gameObject.SetActive(true);
        Host.Frame();
        // The billboard's forward must point from the camera toward the panel.
        var away = (panel.position - Camera.main.transform.position).normalized;
        Assert.True(Vector3.Distance(panel.forward, away) < 1e-3f);

        // keepUpright removes the vertical part of the forward.
        TutorialScene.Set(panel.GetComponent<Billboard>(), "keepUpright", true);
        Host.Frame();
        Assert.Equal(0f, panel.forward.y, 3);
    }

    [Fact]
    public void AnimalPlaysTheStateOfItsType()
    {
        var animal = Find<AnimalCtrl>("Chicken");
        Assert.True(Playing("Chicken", animal.GetComponent<Animator>()));
        TutorialScene.Set(animal, "animalType", AnimalType.Cow);
        Host.Frame();
        Assert.True(Playing("Cow", animal.GetComponent<Animator>()));
    }

    [Fact]
    public void NpcFollowsActiveWaypointsInOrderAndShowsItsModelOnce()
    {
        var npc = Find<NpcMovementCtrl>("Cat NPC");
        Host.Wait(1.1f);
        // After 1.1 seconds the first waypoint is used and off, the second is active, and the NPC
        // is between z 58.1 and 58.5.
        Assert.True(npc.waypoints[0].wasUsed && !npc.waypoints[0].isActive && npc.waypoints[1].isActive);
        Assert.InRange(npc.transform.position.z, 58.1f, 58.5f);
        Host.Wait(2f);
        Assert.Equal(new Vector3(40f, 0f, 61f), npc.transform.position);
        Assert.True(npc.waypoints[1].wasUsed);
        Assert.Equal(2, npc.transform.Cast<Transform>().Count(c => c.name == "Cat Model(Clone)"));
    }

    [Fact]
    public void StepClipsComeFromTheGroundTypeOrNull()
    {
        var soundFX = Player.GetComponent<PlayerSoundFX>();
        Assert.StartsWith("Step Grass", soundFX.GetRandomStepClip(GroundType.Grass).name);
        // Dirt and Metal have no step clips, so they give null.
        Assert.Null(soundFX.GetRandomStepClip(GroundType.Dirt));
        Assert.Null(soundFX.GetRandomStepClip(GroundType.Metal));
        Assert.StartsWith("Fart", soundFX.GetRandomFartClip().name);
    }
}
