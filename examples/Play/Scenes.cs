/*
 * Builds the menu and game scenes in code instead of loading scene files; Register maps each scene
 * name to its builder method. Node, Box, Lamp and MainCamera create an object and parent it under
 * a root, so every position passed in is local to that parent. BuildMenu hands its lights,
 * renderers and pivot to a MenuScene component. BuildGame lays the street out along +Z from the
 * player at the origin and hands the post-processing volumes and new materials to StoryDirector
 * and AtmosphereFX. Both builders finish by adding a GameUI on its own object; GameUI picks its
 * screens from what the builder created.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;

// Сцены вместо файлов Unity: только объекты с именами и полями, которые ищут скрипты
public static class Scenes
{
    public static void Register()
    {
        SceneManager.Register("Menu", BuildMenu);
        SceneManager.Register("Game", BuildGame);
    }

    /// <summary>
    /// Each call creates a separate URP Lit material, so no two fields share a material instance.
    /// </summary>
    static Material Mat(string name) => new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };

    static GameObject Node(string name, Transform parent, Vector3 pos)
    {
        var g = new GameObject(name);
        // worldPositionStays is false, so `pos` is read as a local position under `parent`.
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        return g;
    }

    static GameObject Box(string name, Transform parent, Vector3 pos, Vector3 size)
    {
        // A cube primitive already has a renderer and a box collider, and its scale sets its size.
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.SetParent(parent, false);
        g.transform.localPosition = pos;
        g.transform.localScale = size;
        return g;
    }

    /// <summary>
    /// `range` defaults to 10 m and only matters for point and spot lights.
    /// </summary>
    static Light Lamp(string name, Transform parent, Vector3 pos, LightType type, float intensity, float range = 10f)
    {
        var l = Node(name, parent, pos).AddComponent<Light>();
        l.type = type; l.intensity = intensity; l.range = range;
        return l;
    }

    static Camera MainCamera(Transform parent, Vector3 pos)
    {
        var c = Node("Main Camera", parent, pos);
        // The tag lets Camera.main find this camera, which GameUI.Val uses as an FOV fallback.
        c.tag = "MainCamera";
        var cam = c.AddComponent<Camera>();
        cam.fieldOfView = 75f;
        return cam;
    }

    // комната за меню: камера, лампочка, неон, окно, телевизор, свечи, телефон, фары
    public static void BuildMenu()
    {
        var room = new GameObject("MenuRoom").transform;
        var cam = MainCamera(room, new Vector3(0, 1.5f, -3));
        var bulbPivot = Node("BulbPivot", room, new Vector3(0, 2.6f, 0)).transform;
        // The bulb hangs 0.4 m below its pivot, and its light sits 0.45 m below it. Because both
        // are children of the pivot, moving or rotating the pivot carries them together.
        var bulb = Box("Bulb", bulbPivot, new Vector3(0, -0.4f, 0), Vector3.one * 0.1f);
        // The emission colour is set on the renderer's own material instance, so only the bulb
        // changes; the phone gets its own colour the same way.
        bulb.GetComponent<Renderer>().material.SetColor("_EmissionColor", new Color(1f, 0.8f, 0.5f));
        var tv = Box("TV", room, new Vector3(1.5f, 0.6f, 1), new Vector3(0.8f, 0.5f, 0.1f));
        var phone = Box("Phone", room, new Vector3(-0.5f, 0.02f, 0.5f), new Vector3(0.08f, 0.02f, 0.15f));
        phone.GetComponent<Renderer>().material.SetColor("_EmissionColor", new Color(0.3f, 0.6f, 1f));
        var ms = room.gameObject.AddComponent<MenuScene>();
        ms.cam = cam.transform; ms.lookAt = new Vector3(0, 1, 2); ms.pushTarget = new Vector3(0, 1.2f, 1.5f);
        ms.bulbPivot = bulbPivot; ms.bulbLight = Lamp("BulbLight", bulbPivot, new Vector3(0, -0.45f, 0), LightType.Point, 2f);
        ms.bulbRenderer = bulb.GetComponent<Renderer>();
        ms.neonLight = Lamp("NeonLight", room, new Vector3(-2, 2, 2), LightType.Point, 1.5f);
        ms.windowLight = Lamp("WindowLight", room, new Vector3(-3, 1.5f, 0), LightType.Spot, 1f);
        ms.tvLight = Lamp("TVLight", room, new Vector3(1.5f, 0.7f, 0.8f), LightType.Point, 0.8f);
        ms.tvScreen = tv.GetComponent<Renderer>();
        // The candle fields are arrays, here holding a single light and a single flame node.
        ms.candleLights = new[] { Lamp("CandleLight", room, new Vector3(0.5f, 0.3f, 1), LightType.Point, 0.4f) };
        ms.candleFlames = new[] { Node("CandleFlame", room, new Vector3(0.5f, 0.25f, 1)).transform };
        ms.phoneLight = Lamp("PhoneLight", room, new Vector3(-0.5f, 0.1f, 0.5f), LightType.Point, 0.3f);
        ms.phoneRenderer = phone.GetComponent<Renderer>();
        // The headlight starts at intensity 0, so it gives no light until something raises it.
        ms.headlight = Lamp("Headlight", room, new Vector3(-8, 1.3f, 0), LightType.Spot, 0f);
        // GameUI.Start builds the title menu when MenuScene.I is set.
        new GameObject("UI").AddComponent<GameUI>();
    }

    // улица: игрок, барыга у двери, путевые точки, зоны, реквизит, лампы, финал, пост-эффекты
    public static void BuildGame()
    {
        var level = new GameObject("LEVEL").transform;
        // The street is 16 m wide and runs from z = -10 to z = 130 (centre 60, length 140). Its
        // top face sits at y = 0 (centre -0.5, height 1).
        Box("Street", level, new Vector3(0, -0.5f, 60), new Vector3(16, 1, 140));
        Box("Canopy", level, new Vector3(-4, 3.2f, 8), new Vector3(3, 0.2f, 3));
        Box("FireBarrel_1", level, new Vector3(-5, 0.5f, 20), new Vector3(0.6f, 1, 0.6f));
        Box("Vent_1", level, new Vector3(6, 0.3f, 30), new Vector3(1, 0.6f, 1));
        Box("Pipe_Sewer_1", level, new Vector3(-6, 0.2f, 45), new Vector3(0.5f, 0.4f, 0.5f));
        // дверь у барыги (её он вышибает) и дверь дальше по улице (её бьёт герой)
        Box("Door_Alley", level, new Vector3(3.5f, 1.1f, 16), new Vector3(1.2f, 2.2f, 0.15f)).AddComponent<Breakable>().isDoor = true;
        // The iron door spans 3 m across the middle of the street at z = 40. The bouncer at z = 60
        // is marked as an enemy, and the crate is a plain breakable.
        Box("Door_Iron", level, new Vector3(0, 1.1f, 40), new Vector3(3, 2.2f, 0.15f)).AddComponent<Breakable>().isDoor = true;
        Box("Bouncer_1", level, new Vector3(0, 0.9f, 60), new Vector3(0.6f, 1.8f, 0.4f)).AddComponent<Breakable>().isEnemy = true;
        Box("Crate_1", level, new Vector3(5, 0.4f, 24), Vector3.one * 0.8f).AddComponent<Breakable>();

        var lamps = new GameObject("LAMPS").transform;
        Lamp("FlickerLight_1", lamps, new Vector3(-4, 2.8f, 8), LightType.Point, 12f, 8f);
        Lamp("BlinkLight_1", lamps, new Vector3(-3, 2.8f, 9), LightType.Point, 6f, 5f);
        Lamp("FireLight_1", lamps, new Vector3(-5, 1.5f, 20), LightType.Point, 4f, 5f);
        // The spot sits 20 m up, and an 80° pitch about X aims it mostly downward and slightly
        // toward +Z, with a 30° cone.
        var moonSpot = Lamp("Moon_Spot", lamps, new Vector3(0, 20, 30), LightType.Spot, 2f, 30f);
        moonSpot.spotAngle = 30f; moonSpot.transform.rotation = Quaternion.Euler(80, 0, 0);
        // A weak directional light, handed to StoryDirector as `moon`.
        var moon = Lamp("MoonLight", lamps, new Vector3(0, 30, 0), LightType.Directional, 0.3f);

        var player = new GameObject("Player");
        // With the camera 0.7 m above the player's origin, the eye height is 1.7 m.
        player.transform.position = new Vector3(0, 1, 0);
        player.AddComponent<CharacterController>();
        player.AddComponent<RavePlayerController>();
        player.AddComponent<PlayerBreaker>();
        MainCamera(player.transform, new Vector3(0, 0.7f, 0));

        var dealer = new GameObject("Dealer");
        // The dealer stands 14 m down the street, turned 180° to face back toward the player at
        // the origin.
        dealer.transform.SetPositionAndRotation(new Vector3(0, 0, 14), Quaternion.Euler(0, 180, 0));
        dealer.AddComponent<ProcCharacter>();

        // путевые точки на высоте 1 м над улицей: барыга бежит по ним
        var wps = new GameObject("Waypoints").transform;
        // There are 25 points, WP_0 to WP_24, spaced 5 m apart from z = 16 to z = 136.
        for (int i = 0; i <= 24; i++) Node("WP_" + i, wps, new Vector3(0, 1, 16 + i * 5));
        // Four trigger boxes, each 16 m wide, 4 m high and 2 m deep, cross the whole street at z =
        // 25, 50, 75 and 100. Each is named ZoneTrigger_ plus its zone.
        foreach (var (zone, z) in new[] { ("alley", 25f), ("club", 50f), ("metro", 75f), ("final", 100f) })
        {
            var t = Node("ZoneTrigger_" + zone, level, new Vector3(0, 1, z)).AddComponent<BoxCollider>();
            t.size = new Vector3(16, 4, 2); t.isTrigger = true;
        }
        // The finale markers are empty nodes that only carry positions, placed between z = 118 and
        // z = 140, beyond the last zone trigger.
        Node("Finale_TripPipe", level, new Vector3(0, 0.1f, 118));
        Node("Finale_DealerFallPoint", level, new Vector3(0, 0, 120));
        Node("Finale_HeroSeat", level, new Vector3(-5, 0.5f, 122));
        Node("Finale_SunriseDirection", level, new Vector3(-5, 0.5f, 140));

        var car = Box("CityCar_1", level, new Vector3(-7, 0.6f, 0), new Vector3(1.8f, 1.2f, 4)).AddComponent<CityCar>();
        // The car starts at x = -7 beside the player and is given a forward direction and a range
        // of 120.
        car.dir = Vector3.forward; car.range = 120f;

        // The withdrawal volume starts at weight 0 and the trip volume at weight 1 (see Volume
        // below). The dawn volume is global with an empty profile.
        var lomka = Volume("PostFX_Withdrawal", DrugTripFX.Mode.Withdrawal);
        var trip = Volume("PostFX_Trip", DrugTripFX.Mode.Trip);
        var dawn = new GameObject("PostFX_Dawn").AddComponent<Volume>();
        dawn.isGlobal = true; dawn.profile = ScriptableObject.CreateInstance<VolumeProfile>();

        var sd = new GameObject("Director").AddComponent<StoryDirector>();
        sd.lomkaVolume = lomka; sd.tripVolume = trip; sd.dawnVolume = dawn; sd.moon = moon;
        sd.skinMat = Mat("Skin"); sd.sleeveMat = Mat("Sleeve"); sd.glassMat = Mat("Glass"); sd.liquidMat = Mat("Liquid");
        sd.metalMat = Mat("Metal"); sd.darkMat = Mat("Dark"); sd.emberMat = Mat("Ember"); sd.moneyMat = Mat("Money");
        sd.neonMats = new[] { Mat("Neon_Pink"), Mat("Neon_Blue") };

        var fx = new GameObject("Atmosphere").AddComponent<AtmosphereFX>();
        fx.shaftMat = Mat("Shaft"); fx.haloMat = Mat("Halo"); fx.fireMat = Mat("Fire"); fx.emberMat = Mat("Ember");
        fx.sparkMat = Mat("Spark"); fx.smokeMat = Mat("Smoke"); fx.steamMat = Mat("Steam"); fx.dustMat = Mat("Dust");
        fx.glintMat = Mat("Glint"); fx.hazeMat = Mat("Haze");

        new GameObject("UI").AddComponent<GameUI>();
    }

    // глобальный объём с профилем ломки или прихода
    static Volume Volume(string name, DrugTripFX.Mode mode)
    {
        var g = new GameObject(name);
        var v = g.AddComponent<Volume>();
        // Only the trip volume starts at full weight; withdrawal starts at zero.
        v.isGlobal = true; v.weight = mode == DrugTripFX.Mode.Trip ? 1f : 0f;
        var p = ScriptableObject.CreateInstance<VolumeProfile>();
        // Add(true) marks every parameter of the component as overridden. Both modes get colour
        // adjustments, lens distortion, chromatic aberration and a vignette at 0.3 intensity.
        p.Add<ColorAdjustments>(true); p.Add<LensDistortion>(true); p.Add<ChromaticAberration>(true);
        p.Add<Vignette>(true).intensity.Override(0.3f);
        // Only the trip profile adds bloom, split toning and a channel mixer.
        if (mode == DrugTripFX.Mode.Trip) { p.Add<Bloom>(true); p.Add<SplitToning>(true); p.Add<ChannelMixer>(true); }
        v.profile = p;
        // DrugTripFX sits on the same object as the volume it belongs to.
        g.AddComponent<DrugTripFX>().mode = mode;
        return v;
    }
}
