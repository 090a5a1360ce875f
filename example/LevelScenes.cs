// The level scenes, loaded additively into the game scene: a root tagged "Level" (with TilesToBend) holding
// the tiles and goals of the level's mode, laid out in the cannon's reach.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class LevelScenes
{
    public static readonly PhysicsMaterial2D Bouncy = new PhysicsMaterial2D { bounciness = 0.6f, friction = 0.1f };

    public static void Register()
    {
        Reg("Level_Intro", Colored);
        Reg("Level_B0_1", Colored);
        Reg("Level_B5_1", Colored);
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
    public static T Tile<T>(Transform parent, float x, float y, bool goal = false, float w = 1.2f, float h = 0.5f) where T : CollisionableObject
    {
        GameObject go = GameScene.Go(typeof(T).Name, parent, x, y, "CollisionableObject");
        go.AddComponent<SpriteRenderer>();
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(w, h);
        box.sharedMaterial = Bouncy;
        T tile = go.AddComponent<T>();
        tile.isGoal = goal;
        tile.category = goal ? "pink" : "blue";
        return tile;
    }

    // Three goal tiles among plain ones.
    static void Colored(Transform root)
    {
        for (int i = 0; i < 5; i++)
        {
            Tile<MortalObject>(root, -6f + 3f * i, 12f, i % 2 == 0);
        }
        Tile<MortalObject>(root, -3f, 9f);
        Tile<MortalObject>(root, 3f, 9f);
    }
}
