/*
 * Each test starts a scene with a GameScene helper, sets up or finds the ambient objects, steps
 * frames with GameScene.Frames or GameScene.RunUntil, and then asserts on the positions, sprites,
 * colours and flags that the game's own update code changed. PlantedFarm turns the started farm
 * into four planted, watered tiles and registers PlantDataHolder objects in manager.allPlants,
 * which the butterfly tests count on. Scene singletons such as ParticleHandler.instance,
 * SettingsHolder.instance and SpriteOverseer.instance are read only after the test's scene has
 * started.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// Job 30: ambient life and effects: butterflies (spawning, pollinating), worms, ladybugs, the leaf particles moved by
// ParticleHandlerJob, the sprite overseer's water reflections and the vine sway.
public class AmbientTests
{

    // A 2x2 farm of watered dirt, each tile growing a crop, with the given number of plants counted.
    static Manager PlantedFarm(int plants)
    {
        // The lambda gets the save that the farm is started from, so the tiles painted into it are
        // there for GetFarmTileAt below.
        Manager manager = GameScene.StartFarm(save =>
        {
            GameScene.PaintFarm(save, 2);
        });
        // All four tiles share this one PlantData; its 1000 s growth time is long next to the few
        // frames the butterfly test runs, so the growthAmount rise that test checks comes from
        // pollination and not from time.
        var crop = new PlantData { name = "Seed_Carrot", growthTimeInSeconds = 1000f };
        for (int x = 0; x < 2; x++)
            for (int y = 0; y < 2; y++)
            {
                Manager.FarmTileData tile = manager.GetFarmTileAt(x, y);
                tile.cropData = crop;
                tile.isPlanted = tile.isWatered = true;
                tile.waterAmount = 1; // watered up to the crop's only water mark, at the end of its growth
            }
        for (int i = 0; i < plants; i++)
        {
            var plant = new GameObject("plant").AddComponent<PlantDataHolder>();
            plant.obRef = plant.gameObject;
            plant.transRef = plant.transform;
            // Plant i sits on tile (i % 2, i / 2 % 2), cycling through the four tiles: i = 5 gives
            // (1, 0) and i = 6 gives (0, 1), so with more than four plants several plants share a
            // tile.
            plant.dataRef = manager.GetFarmTileAt(i % 2, i / 2 % 2);
            manager.allPlants.Add(plant);
        }
        return manager;
    }

    // The butterflies of the farm (the main menu's forest has its own).
    static Butterfly[] FarmButterflies() =>
        System.Array.FindAll(Object.FindObjectsByType<Butterfly>(FindObjectsSortMode.None), b => !b.menuButter);

    [Fact]
    public void ButterfliesComeFromOffScreenAndPollinateTheCropTheyReach()
    {
        // Seven is the smallest plant count that yields a butterfly under the one-per-seven rule
        // the theory below checks, so Assert.Single expects exactly one.
        Manager manager = PlantedFarm(7);
        GameScene.Frames(30); // one spawn try every 0.5 s
        Butterfly butterfly = Assert.Single(FarmButterflies());
        // A viewport coordinate outside 0 to 1 on either axis is off screen, so this shows the
        // butterfly spawned beyond the camera's view.
        Vector3 seen = Manager.mainCamera.WorldToViewportPoint(butterfly.transform.position);
        Assert.True(seen.x < 0 || seen.x > 1 || seen.y < 0 || seen.y > 1);

        Vector3Int target = butterfly.targetPos;
        Assert.NotNull(manager.GetFarmTileAt(target.x, target.y)); // it heads for the farm
        // The butterfly is put 0.01 to the right of its rounded target, close enough for the next
        // frames to treat it as arrived and pollinate that tile.
        butterfly.transform.position = butterfly.targetPosRounded + new Vector3(0.01f, 0, 0);
        GameScene.Frames(5);
        Assert.True(manager.GetFarmTileAt(target.x, target.y).growthAmount >= 3.5f);
    }

    [Theory]
    [InlineData(6, 0)]
    [InlineData(14, 2)]
    public void OneButterflyFliesForEverySevenPlants(int plants, int butterflies)
    {
        PlantedFarm(plants);
        GameScene.Frames(150);
        Assert.Equal(butterflies, FarmButterflies().Length);
    }

    [Fact]
    public void WormsCrawlSidewaysOnThePixelGridTheWayTheyFace()
    {
        GameScene.Start();
        Worm worm = Object.FindAnyObjectByType<Worm>();
        var render = worm.GetComponent<SpriteRenderer>();
        Vector3 start = worm.transform.position;

        GameScene.Frames(100);
        Vector3 pos = worm.transform.position;
        // The worm only moves sideways, so y must match exactly; with flipX set it heads right (x
        // grows), otherwise it heads left.
        Assert.Equal(start.y, pos.y);
        Assert.True(render.flipX ? pos.x > start.x : pos.x < start.x);
        // x times 16 must be whole to 3 decimals, so x lies on a 1/16 grid: 1.0625 gives 17 and
        // passes, while 1.07 gives 17.12 and fails.
        Assert.Equal(0f, pos.x * 16f - Mathf.Round(pos.x * 16f), 3);
        Assert.Contains(render.sprite, worm.wormSprites);
    }

    [Fact]
    public void LadybugsWanderNearWhereTheyLive()
    {
        GameScene.Start();
        Transform bug = Object.FindAnyObjectByType<LadyBug>().transform;
        Vector3 home = bug.position;

        bool moved = false;
        for (int i = 0; i < 200; i++)
        {
            GameScene.Frames(1);
            Vector3 pos = bug.position;
            // Vector3 != is approximate, so moved turns true only once the bug is at least 1e-5
            // away from home.
            moved |= pos != home;
            // The bound is checked on every one of the 200 frames, not only at the end, so a
            // single excursion beyond it fails the test.
            Assert.True(Mathf.Abs(pos.x - home.x) <= 8.4f && Mathf.Abs(pos.y - home.y) <= 8.2f);
        }
        Assert.True(moved);
    }

    [Fact]
    public void CloudsDriftInEveryHalfMinute()
    {
        GameScene.Start();
        CloudManager clouds = Object.FindAnyObjectByType<CloudManager>();

        GameScene.Frames(1500);
        // After 1500 frames exactly one cloud must exist, with a sprite taken from the manager's
        // cloudSprites.
        GameObject cloud = Assert.Single(clouds.cloudObjects);
        Assert.Contains(cloud.GetComponent<SpriteRenderer>().sprite, clouds.cloudSprites);
        Vector3 spawned = cloud.transform.position;
        GameScene.Frames(10);
        // Assert.NotEqual compares through Vector3.Equals, which is exact per component, so any
        // drift at all over 10 frames passes.
        Assert.NotEqual(spawned, cloud.transform.position);
    }

    [Fact]
    public void LeafParticlesDriftDownLandFadeAndAreParked()
    {
        GameScene.StartMenu(); // the menu's settings load parks every particle
        ParticleHandler handler = ParticleHandler.instance;
        var leaf = new GameObject("Leaf");
        var shadow = new GameObject("Shadow");
        // A hand-built particle with both renderers, a sorting group and a low starting height of
        // 0.04, so it reaches the ground soon after the frames start.
        var particle = new ParticleHandler.Particle
        {
            ob = leaf, trans = leaf.transform, shadowTrans = shadow.transform,
            rend = leaf.AddComponent<SpriteRenderer>(), shadRend = shadow.AddComponent<SpriteRenderer>(),
            sortGroup = leaf.AddComponent<SortingGroup>(), hasRenderer = true, height = 0.04f,
        };
        handler.particlesToMove.Add(particle);

        GameScene.Frames(10);
        Assert.True(leaf.transform.position.x < 0f); // the drift is to the left
        // A height below its start value shows the leaf is dropping toward its shadow.
        Assert.True(particle.height < 0.04f);

        // stopDrop is the flag set on landing; frames are stepped until it turns true.
        GameScene.RunUntil(() => particle.stopDrop, 100); // landed
        GameScene.Frames(50);
        Assert.InRange(particle.rend.color.a, 0.1f, 0.9f); // fading over 3 s
        // The shadow's alpha follows the leaf's alpha times a fixed factor, compared to 4
        // decimals, so the shadow fades along with the leaf.
        Assert.Equal(0.5882353f * particle.alpha, particle.shadRend.color.a, 4);

        // Parking both clears active and deactivates the leaf's GameObject, and both are checked.
        GameScene.RunUntil(() => !particle.active, 200);
        Assert.False(leaf.activeSelf);
    }

    // A particle made in the air drifts down slowly, drawn above its shadow by its height.
    [Fact]
    public void AParticleInTheAirStaysAboveItsShadowByItsHeight()
    {
        GameScene.StartFarm();
        ParticleHandler handler = ParticleHandler.instance;
        var leaf = new Sprite();
        handler.CreateParticle(new Vector3(2f, 2f, 0f), 1f, 0f, false, Color.white, leaf);
        // The sprite is a fresh instance, so matching the renderer's sprite by reference finds
        // exactly this particle among all the others.
        ParticleHandler.Particle particle = handler.particlesToMove.Find(p => p.rend.sprite == leaf);

        GameScene.Frames(10);
        Vector3 sprite = particle.trans.position;
        Assert.InRange(sprite.y, 1.8f, 2.2f); // a slow fall, give or take the wind
        // The sprite is drawn above its shadow by exactly the particle's height, to 3 decimals.
        Assert.Equal(particle.height, sprite.y - particle.shadowTrans.position.y, 3);
        Assert.True(particle.height > 0.8f);
    }

    [Fact]
    public void TheMenuStartsWithItsLeavesAndAShakenPlantDropsMore()
    {
        Manager manager = PlantedFarm(1);
        ParticleHandler handler = ParticleHandler.instance;
        Assert.Equal(300, handler.particlesToMove.Count); // the menu's leaves, made at the scene's start

        // Counts particles that are both marked active and have an active GameObject; parked
        // particles fail both.
        int Flying() => handler.particlesToMove.FindAll(p => p.active && p.ob.activeSelf).Count;
        int before = Flying();
        // Shakes up to ten times, 60 frames apart, and stops as soon as the count has risen.
        for (int i = 0; i < 10 && Flying() == before; i++)
        {
            manager.HitPlant(manager.allPlants[0].transform, null); // none, one or two leaves a shake
            GameScene.Frames(60);
        }
        Assert.True(Flying() > before);
    }

    [Fact]
    public void ParticlesSettingParksEveryFlyingParticle()
    {
        GameScene.Start();
        var leaf = new GameObject("Leaf");
        var particle = new ParticleHandler.Particle { ob = leaf, trans = leaf.transform, height = 1f };
        ParticleHandler.instance.particlesToMove.Add(particle);

        // No frames are stepped, so switching the setting off must park the flying particle at
        // once.
        SettingsHolder.instance.SetParticlesSetting(); // off
        Assert.False(SettingsHolder.Particles);
        Assert.False(particle.active);
        Assert.False(leaf.activeSelf);
    }

    [Fact]
    public void SpritesGetOneUpsideDownHalfClearReflection()
    {
        Manager manager = GameScene.StartFarm();
        SpriteOverseer overseer = SpriteOverseer.instance;
        overseer.avoidLayer = 9; // the scene's layer for what is not mirrored
        var tree = new GameObject("Tree");
        tree.transform.position = new Vector3(3, 2, 0);
        tree.transform.localScale = new Vector3(1, 2, 1);
        var sprite = new Sprite();
        tree.AddComponent<SpriteRenderer>().sprite = sprite;
        var skipped = new GameObject("Mirror");
        // This object is on the avoid layer, so no reflection may carry its sprite.
        skipped.layer = overseer.avoidLayer;
        skipped.AddComponent<SpriteRenderer>().sprite = new Sprite();
        // Children that existed before the frames are skipped, so only reflections made during the
        // frames below are examined.
        int before = overseer.transform.childCount;

        GameScene.Frames(120); // the scene is looked over once a second
        int copies = 0;
        for (int i = before; i < overseer.transform.childCount; i++)
        {
            SpriteRenderer copy = overseer.transform.GetChild(i).GetComponent<SpriteRenderer>();
            Assert.NotSame(skipped.GetComponent<SpriteRenderer>().sprite, copy.sprite);
            if (copy.sprite != sprite) continue;
            copies++;
            // The reflection keeps the tree's scale (1, 2) with y negated to (1, -2); the cast to
            // Vector2 drops z, and Assert.Equal compares exactly.
            Assert.Equal(new Vector2(1, -2), (Vector2)copy.transform.localScale);
            // The reflection sits at the tree's own position, with no offset.
            Assert.Equal(new Vector3(3, 2, 0), copy.transform.position);
            Assert.Equal(0.5f, copy.color.a);
        }
        // Exactly one copy after 120 frames, so repeated looks over the scene do not mirror the
        // tree twice.
        Assert.Equal(1, copies);
    }

    [Fact]
    public void VinesSwayInTheWindWithTheirSegmentsKeptInLine()
    {
        GameScene.Start();
        VineChainSway chain = Object.FindAnyObjectByType<VineChainSway>();

        GameScene.Frames(60);
        Transform tip = chain.segments[2];
        // localEulerAngles.z runs from 0 to 360; values above 180 are mapped to negatives, so 350
        // becomes -10 and the check is on a signed angle within ±12.
        float angle = tip.localEulerAngles.z > 180f ? tip.localEulerAngles.z - 360f : tip.localEulerAngles.z;
        Assert.NotEqual(0f, angle);
        Assert.True(Mathf.Abs(angle) <= 12f);
        // The sway only rotates: the tip stays exactly one segmentLength straight below its
        // parent.
        Assert.Equal(new Vector3(0, -chain.segmentLength, 0), tip.localPosition);

        SettingsHolder.instance.SetWindSetting(); // wind off: the vines hold still
        // With the wind off, the rotation taken here must stay unchanged over 20 more frames.
        Quaternion held = tip.localRotation;
        GameScene.Frames(20);
        Assert.Equal(held, tip.localRotation);
    }
}
