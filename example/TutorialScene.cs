/*
 * Calls Engine.Reset first, so a second Build replaces the first scene instead of adding to it.
 * Root creates each top-level object inactive and records it in roots, and Child hangs others
 * under a parent. Set fills private serialized fields by name through reflection, and Get reads
 * them back for the host. The last loop activates the roots in creation order, so the Game object,
 * made last, comes after everything it refers to.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UIElements;

/// <summary>
/// Builds the tutorial scene in code, as the scene file would: every object the scripts look up,
/// with the components and serialized fields the scene gives them. Art is blank: empty models,
/// silent clips, blank sprites. Objects are built inactive and woken in order at the end.
/// </summary>
public static class TutorialScene
{
    /// <summary>
    /// Top-level objects of the current build, in creation order; Root appends to it, and Build
    /// clears it once Reset has destroyed the old objects.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    public static void Build()
    {
        Engine.Reset();
        roots.Clear();
        // Reset clears layer names, so the layer is added anew on every build; both the map's
        // layer and the player's groundMask come from it.
        int terrainLayer = LayerMask.AddLayer("Terrain");

        var ui = Root("UI", Vector3.zero);
        var gameUI = Child(ui, "Game UI", Vector3.zero);
        gameUI.AddComponent<UIDocument>().visualTreeAsset = View("GameUI.uxml");
        gameUI.AddComponent<InventoryUIControl>();
        gameUI.AddComponent<LovebarUIControl>();
        Child(ui, "DEV UI", Vector3.zero).AddComponent<UIDocument>().visualTreeAsset = View("DevUI.uxml");

        var map = Root("Map", Vector3.zero);
        map.layer = terrainLayer;
        var terrain = map.AddComponent<Terrain>();
        terrain.terrainData = PaintedTerrain();
        map.AddComponent<TerrainCollider>();
        map.AddComponent<TerrainTextureSampler>().terrain = terrain;

        // The rig sits at the map's centre; the camera, 14 up and 14 back and pointed along (0,
        // -1, 1), looks 45 degrees down toward +z from about 19.8 units away.
        var dolly = Root("Dolly", new Vector3(50f, 0f, 50f));
        var camera = Child(dolly, "Main Camera", new Vector3(0f, 14f, -14f));
        camera.tag = "MainCamera";
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 1f), Vector3.up);
        Set(dolly.AddComponent<CameraControl>(), "cam", camera.AddComponent<Camera>());

        var player = Root("Player", new Vector3(50f, 0f, 50f));
        player.tag = "Player";
        player.AddComponent<Rigidbody>().isKinematic = true;
        Set(player.AddComponent<CapsuleCollider>(), "center", Vector3.up);
        player.AddComponent<PlayerControl>();
        Set(player.AddComponent<PlayerMovement>(), "groundMask", (LayerMask)LayerMask.GetMask("Terrain"),
            "markerPrefab", GameObject.CreatePrefab("Click Marker"), "sampler", map.GetComponent<TerrainTextureSampler>(),
            "idleAnimation", new AnimationClip { name = "Idle" }, "runAnimation", new AnimationClip { name = "Run" },
            "talkAnimation", new AnimationClip { name = "Talk" });
        Set(player.AddComponent<PlayerGlowControl>(), "targetLight", Child(player, "Glow", Vector3.up).AddComponent<Light>());
        // Grass gets three step clips, while the Dirt set is kept with an empty list.
        Set(player.AddComponent<PlayerSoundFX>(), "fartClips", Clips("Fart", 2, 0.5f), "stepClips", new List<SoundFXSet> {
            new SoundFXSet { groundType = GroundType.Grass, stepClips = Clips("Step Grass", 3, 0.2f) },
            new SoundFXSet { groundType = GroundType.Dirt, stepClips = new List<AudioClip>() } });
        Child(player, "Voice", Vector3.zero).AddComponent<AudioSource>();
        Child(player, "Model", Vector3.zero).AddComponent<Animator>();
        Child(player, "Love Aura", Vector3.zero).AddComponent<ParticleSystem>();

        var sign = Root("Placa Tut", new Vector3(56f, 0f, 50f));
        Set(sign.AddComponent<BoxCollider>(), "isTrigger", true, "size", new Vector3(3f, 3f, 3f));
        Child(sign, "Panel", Vector3.up * 2f).SetActive(false);
        Set(sign.AddComponent<InteractableControl>(), "item", Item("placa-tut", "Placa"), "model", GameObject.CreatePrefab("Sign Model"), "modelScale", 1f);

        Pickable("Pick Tut", new Vector3(45f, 0f, 53f), Item("tut-gem", "Gema"));
        var flower = Item("flower", "Flor");
        // Both flower picks share one Item object, so both carry the ID "flower".
        Pickable("Flower Pick 1", new Vector3(44f, 0f, 46f), flower);
        Pickable("Flower Pick 2", new Vector3(47f, 0f, 45f), flower);

        // A 4 × 4 trigger placed near the flower cells painted in PaintedTerrain.
        var field = Root("Flower Field", new Vector3(56f, 0f, 57f));
        Set(field.AddComponent<BoxCollider>(), "isTrigger", true, "size", new Vector3(4f, 2f, 4f));
        Set(field.AddComponent<RegenPlace>(), "regenRate", 10f);

        var npc = Root("Cat NPC", new Vector3(42f, 0f, 58f));
        Set(npc.AddComponent<SphereCollider>(), "isTrigger", true, "radius", 1.5f);
        npc.AddComponent<AudioSource>().clip = Clip("Cat Voice", 1f);
        var npcData = ScriptableObject.CreateInstance<NPC>();
        npcData.Model = GameObject.CreatePrefab("Cat Model");
        Set(npc.AddComponent<NpcControl>(), "npc", npcData);
        Set(npc.AddComponent<DialogControl>(), "dialogText", "Miau! Bem-vinda à Vila dos Gatos.");
        npc.AddComponent<NPCEditor>();
        // Waypoint makes each point a root of its own, added after the NPC, so the points are
        // activated after it.
        npc.AddComponent<NpcMovementCtrl>().waypoints = new[] { Waypoint("Waypoint 1", new Vector3(40f, 0f, 58f)), Waypoint("Waypoint 2", new Vector3(40f, 0f, 61f)) };
        Child(npc, "InteractPanel", Vector3.up * 2f).AddComponent<Billboard>();

        var campfire = Root("Campfire", new Vector3(58f, 0f, 44f));
        campfire.AddComponent<FireLightControl>();
        Set(Child(campfire, "Fire Light", Vector3.up).AddComponent<Light>(), "type", LightType.Point);

        var chicken = Root("Chicken", new Vector3(41f, 0f, 50f));
        chicken.AddComponent<Animator>();
        Set(chicken.AddComponent<AnimalCtrl>(), "animalType", AnimalType.Chicken);

        // One list of 14 clips of 0.1 s each, given to both NarrationControl and GameControl.
        var narrations = Clips("Narration", 14, 0.1f);
        Set(Root("Narration", Vector3.zero).AddComponent<NarrationControl>(), "narrationClips", narrations);

        // Game is the last root made, so it is activated after every object it refers to.
        var game = Root("Game", Vector3.zero);
        Set(game.AddComponent<GameControl>(), "playerControl", player.GetComponent<PlayerControl>(),
            "playerMovement", player.GetComponent<PlayerMovement>(), "playerGlow", player.GetComponent<PlayerGlowControl>(),
            "narrationPlayer", Child(game, "Narration Player", Vector3.zero).AddComponent<AudioSource>(),
            "soundtrackPlayer", Child(game, "Soundtrack Player", Vector3.zero).AddComponent<AudioSource>(),
            "soundtrackClips", Clips("Soundtrack", 2, 0.5f), "narrationClips", narrations, "soundtrackVolume", 0.8f, "runQuests", true);
        // Host.State finds this light as the child of Game/Lights.
        var sun = Child(Child(game, "Lights", Vector3.zero), "Sun", Vector3.zero).AddComponent<Light>();
        sun.type = LightType.Directional;
        Set(sun.transform.parent.gameObject.AddComponent<LightManager>(), "sun", sun);

        foreach (var root in roots)
            root.SetActive(true);
    }

    /// <summary>
    /// Made inactive first; only Build's last loop activates it.
    /// </summary>
    static GameObject Root(string name, Vector3 position)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        root.transform.position = position;
        roots.Add(root);
        return root;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        // With worldPositionStays false the local values are kept, so the localPosition set next
        // is the offset from the parent.
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    static void Pickable(string name, Vector3 position, Classes.Item item)
    {
        var pickable = Root(name, position);
        var effect = GameObject.CreatePrefab("Pick Burst");
        var main = effect.AddComponent<ParticleSystem>().main;
        main.duration = 1.5f;
        Set(pickable.AddComponent<PickableControl>(), "item", item, "model", GameObject.CreatePrefab("Pick Model"), "modelScale", 1f,
            "pickUpSound", Clip("Pick Sound", 0.3f), "pickUpEffectPrefab", effect);
        pickable.GetComponent<CapsuleCollider>().isTrigger = true;
        Child(pickable, "Sparkles", Vector3.zero).AddComponent<ParticleSystem>().Play();
    }

    static WaypointCtrl Waypoint(string name, Vector3 position)
    {
        var waypoint = Root(name, position).AddComponent<WaypointCtrl>();
        waypoint.isActive = true;
        return waypoint;
    }

    /// <summary>
    /// Each call makes a new blank 64 × 64 sprite with its pivot at the centre.
    /// </summary>
    static Classes.Item Item(string id, string itemName) => new Classes.Item
    {
        ID = id,
        ItemName = itemName,
        ItemIcon = Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), new Vector2(0.5f, 0.5f))
    };

    /// <summary>
    /// Mono at 44100 Hz, holding seconds × 44100 samples: 0.5 s gives 22050.
    /// </summary>
    static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

    /// <summary>
    /// Names count from 1: Clips("Fart", 2, …) makes "Fart 1" and "Fart 2".
    /// </summary>
    static List<AudioClip> Clips(string name, int count, float seconds) =>
        Enumerable.Range(1, count).Select(i => Clip(name + " " + i, seconds)).ToList();

    /// <summary>
    /// Files are looked up in a UI folder under the program's base directory.
    /// </summary>
    static VisualTreeAsset View(string file) => VisualTreeAsset.Load(Path.Combine(System.AppContext.BaseDirectory, "UI", file));

    /// <summary>
    /// A 100 × 100 map painted grass on the west half and dirt on the east, with flowers under the
    /// flower field.
    /// </summary>
    static TerrainData PaintedTerrain()
    {
        var data = new TerrainData { size = new Vector3(100f, 10f, 100f), alphamapResolution = 21 };
        // Layer order sets the weight index: 0 grass, 1 dirt, 2 flowers.
        data.terrainLayers = new[] { "Grass", "Dirt", "Flowers" }.Select(n => new TerrainLayer { name = n }).ToArray();
        // Indexed [z, x, layer], with z first as SetAlphamaps expects.
        var weights = new float[21, 21, 3];
        for (int z = 0; z < 21; z++)
            for (int x = 0; x < 21; x++)
                weights[z, x, x is 11 or 12 && z is 11 or 12 ? 2 : x < 10 ? 0 : 1] = 1f;
        data.SetAlphamaps(0, 0, weights);
        return data;
    }

    /// <summary>Sets serialized fields by name, as the scene file would: name, value, name, value…</summary>
    public static T Set<T>(T component, params object[] namesAndValues)
    {
        // Takes name/value pairs in order, so an odd count throws IndexOutOfRangeException on the
        // last name. Each value must already have the field's exact type, since FieldInfo.SetValue
        // applies no conversion: hence 1f rather than 1 for float fields, and the cast to
        // LayerMask on the ground mask.
        for (int i = 0; i < namesAndValues.Length; i += 2)
            Field(component.GetType(), (string)namesAndValues[i]).SetValue(component, namesAndValues[i + 1]);
        return component;
    }

    /// <summary>
    /// Host.State reads GameControl's currentQuest through this.
    /// </summary>
    public static object Get(object component, string name) => Field(component.GetType(), name).GetValue(component);

    /// <summary>
    /// GetField on a type does not return private fields declared on its base classes, so the
    /// search climbs BaseType; a name found nowhere ends with a null type and a
    /// NullReferenceException.
    /// </summary>
    static FieldInfo Field(System.Type type, string name) =>
        type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? Field(type.BaseType, name);
}
