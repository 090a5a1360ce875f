// The level scenes, loaded additively into the game scene: a root tagged "Level" (with TilesToBend) holding
// the tiles and goals of the level's mode, laid out in the cannon's reach (board x -8..8, y 5..15).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class LevelScenes
{
    public static void Register()
    {
        Action<Transform> torches = r => Torches(r, -5f, 0f, 5f);
        Action<Transform> coloredAndTorches = r =>
        {
            Torches(r, -5f, 5f);
            Tile<MortalObject>(r, -2f, 10.5f, true);
            Tile<MortalObject>(r, 2f, 10.5f, true);
        };
        Action<Transform> crystals = r => Row<TrollCrystal>(r, true, 8.5f, -5f, 0f, 5f).ForEach(c => c.gameObject.AddComponent<Animator>());
        Action<Transform> trolls = r => Row<Troll>(r, true, 8.5f, -5f, 5f);
        Reg("Level_Intro", Colored);
        Reg("Level_B0_1", Colored);
        Reg("Level_B5_1", Colored);
        Reg("Level_B0_2", torches);
        Reg("Level_B0_3", coloredAndTorches);
        Reg("Level_B0_4", Drop);
        Reg("Level_B0_5", crystals);
        Reg("Level_B0_6", trolls);
        Reg("Level_B0_7", r =>
        {
            List<BuildingObject> parts = Row<BuildingObject>(r, true, 7.5f, -6f, 0f, 6f);
            for (int i = 0; i < parts.Count; i++)
            {
                parts[i].order = i + 1;
                parts[i].piece = GamePrefabs.Fx("SculpturePiece" + (i + 1));
            }
        });
        Reg("Level_B0_8", Freezing);
        Reg("Level_B0_9", Holes);
        Reg("Level_B0_10", Snowgies);
        Reg("Level_B0_11", Paint);
        Reg("Level_B0_12", r =>
        {
            Row<MortalObject>(r, false, 10.5f, -6f, -3f, 0f, 3f, 6f);
            Row<MortalObject>(r, false, 7.5f, -4.5f, -1.5f, 1.5f, 4.5f);
        });
        // The main branch past level 12 reuses the layouts of the modes its levels take.
        Reg("Level_B0_13", Colored);
        Reg("Level_B0_14", Drop);
        Reg("Level_B0_15", coloredAndTorches);
        Reg("Level_B0_16", Freezing);
        Reg("Level_B0_17", Colored);
        Reg("Level_B0_18", trolls);
        Reg("Level_B0_19", crystals);
        Reg("Level_B0_20", torches);
        Reg("Level_B0_21", coloredAndTorches);
        // The sun blast guide drops its bomb at (0, 8), onto a plain tile.
        Reg("Level_B0_22", r =>
        {
            coloredAndTorches(r);
            Tile<MortalObject>(r, 0f, 8f);
        });
    }

    static void Reg(string name, Action<Transform> fill)
    {
        SceneManager.RegisterSceneBuilder(name, () =>
        {
            GameObject root = GameScene.Go(name, null, 0f, 0f, "Level");
            root.AddComponent<TilesToBend>().tileList = new List<CollisionableObject>();
            fill(root.transform);
        });
    }

    // A tile: a box collider tagged "CollisionableObject" with its sprite and the tile's script.
    // A round one (h 0) has a circle of diameter w.
    public static T Tile<T>(Transform parent, float x, float y, bool goal = false, float w = 1.2f, float h = 0.5f) where T : CollisionableObject
    {
        GameObject go = GameScene.Go(typeof(T).Name, parent, x, y, "CollisionableObject");
        go.AddComponent<SpriteRenderer>().sprite = new Sprite();
        if (h > 0f)
        {
            go.AddComponent<BoxCollider2D>().size = new Vector2(w, h);
        }
        else
        {
            go.AddComponent<CircleCollider2D>().radius = w / 2f;
        }
        go.GetComponent<Collider2D>().sharedMaterial = GameScene.Bouncy;
        T tile = go.AddComponent<T>();
        tile.isGoal = goal;
        tile.category = goal ? "pink" : "blue";
        return tile;
    }

    static List<T> Row<T>(Transform parent, bool goal, float y, params float[] xs) where T : CollisionableObject
    {
        List<T> tiles = new List<T>();
        foreach (float x in xs)
        {
            tiles.Add(Tile<T>(parent, x, y, goal));
        }
        return tiles;
    }

    // Three goal tiles among plain ones.
    static void Colored(Transform r)
    {
        for (int i = 0; i < 5; i++)
        {
            Tile<MortalObject>(r, -6f + 3f * i, 10.5f, i % 2 == 0);
        }
        Row<MortalObject>(r, false, 7.5f, -3f, 3f);
    }

    static void Torches(Transform r, params float[] xs)
    {
        foreach (Torch t in Row<Torch>(r, true, 8.5f, xs))
        {
            GameScene.Wire(t, "fireParticle smokeParticle burnWoodParticles");
            t.smokeParticle.SetActive(false);
            t.burnWoodParticles.AddComponent<ParticleSystem>();
        }
        Row<MortalObject>(r, false, 11f, -2.5f, 2.5f);
    }

    // Troll gems resting on breakable pedestals, to drop into the water; the holes are left uncovered ("0").
    static void Drop(Transform r)
    {
        GameScene.Add<HoleCovers>("HoleCovers", r).covers = new HoleCover[0];
        foreach (float x in new[] { -5f, 5f })
        {
            Tile<MortalObject>(r, x, 8.5f, false, 0.8f);
            GameObject go = GameScene.Go("TrollGem", r, x, 9.1f, "PhysicsObject");
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<Rigidbody2D>();
            go.AddComponent<CircleCollider2D>().radius = 0.35f;
            TrollGem gem = go.AddComponent<TrollGem>();
            GameScene.Wire(gem, "illuminatedSprite colors illuminated colliders splashParticlesColors illuminateCurve unilluminateCurve");
            gem.colors.Add(new Sprite());
            gem.illuminated.Add(new Sprite());
            gem.splashParticlesColors.Add(Color.white);
            gem.splashParticles = GamePrefabs.Fx("GemSplash", null, "Color");
        }
        Row<MortalObject>(r, false, 11f, -2f, 2f);
    }

    // Tiles under snow: the covers are the goals; the blizzard may cover more tiles.
    static void Freezing(Transform r)
    {
        GameObject snow = Engine.Prefab(() => Snow(null).gameObject);
        List<MortalObject> tiles = Row<MortalObject>(r, false, 8.5f, -5f, 0f, 5f);
        tiles.AddRange(Row<MortalObject>(r, false, 11f, -2.5f, 2.5f));
        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].snowCoverPrefab = snow;
            if (i < 3)
            {
                tiles[i].cover = Snow(tiles[i]);
            }
        }
    }

    static SnowCover Snow(CollisionableObject tile)
    {
        SnowCover cover = GameScene.Add<SnowCover>("SnowCover", tile != null ? tile.transform : null);
        cover.collisionableObject = tile;
        GameScene.Add<SpriteRenderer>("Snow", cover.transform);
        return cover;
    }

    // Ice covers over holes 2 and 4 ("22": one more hit each); a hit breaks the cover and ends the ball.
    static void Holes(Transform r)
    {
        HoleCovers covers = GameScene.Add<HoleCovers>("HoleCovers", r);
        List<HoleCover> list = new List<HoleCover>();
        foreach (float x in new[] { -3.2f, 3.2f })
        {
            HoleCover c = Tile<HoleCover>(covers.transform, x, GameScene.Bottom + 0.2f, true, 2.24f, 0.28f);
            c.maxHits = 3;
            c.spriteForEachHit = new[] { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
            GameScene.Wire(c, "waterCollider holeUncoveredParticles child");
            c.gameObject.SetActive(false);
            list.Add(c);
        }
        covers.covers = list.ToArray();
        Row<MortalObject>(r, false, 10.5f, -5f, 0f, 5f);
    }

    // Tiles for the snowgies to stand on; RandomSnowgies (under the game controller once the level is in)
    // brings them in one at a time.
    static void Snowgies(Transform r)
    {
        RandomSnowgies rs = GameScene.Add<RandomSnowgies>("RandomSnowgies", r);
        rs.snowgiePrefab = Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go("Snowgie", null, 0f, 0f, "CollisionableObject");
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
            Snowgie s = go.AddComponent<Snowgie>();
            GameScene.Wire(s, "showParticles hitParticles runCurve jumpCurve");
            GameScene.Add<Animator>("Body", go.transform);
            return go;
        });
        Row<MortalObject>(r, false, 9.5f, -6f, -3f, 0f, 3f, 6f);
        Row<MortalObject>(r, false, 6.5f, -4.5f, 4.5f);
    }

    // A green bucket that paints the ball, between two canvases to paint ("2": two green ones).
    static void Paint(Transform r)
    {
        PaintBucket bucket = Tile<PaintBucket>(r, 0f, 10f, false, 1f, 0f);
        bucket.dropParticles = GamePrefabs.Fx("PaintDrops");
        bucket.splashTextures = new Texture2D[4];
        GameObject splash = Engine.Prefab(() =>
        {
            GameObject go = GameScene.Go("PaintSplash");
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            SpriteMeshRenderer sm = go.AddComponent<SpriteMeshRenderer>();
            sm.sprite = new Sprite();
            go.AddComponent<PaintSplash>().spriteMeshRenderer = sm;
            return go;
        });
        foreach (float x in new[] { -5.5f, 5.5f })
        {
            Tile<CanvasObject>(r, x, 7.5f, false, 5f).splashObject = splash;
        }
    }
}
