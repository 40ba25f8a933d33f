/*
 * Sets up what the battle scene needs: named physics layers and which of them collide, prefab
 * factories for both fighters, each arrow and each effect, and a builder the engine runs for the
 * "Battle" scene. None of this is registered until Register runs. Build creates the camera, the
 * manager, the ground and a canvas whose UI tree is grown from "path:codes" specs by Scenes.Node.
 * The prefab helpers share Kid and Limb: Kid makes a positioned child, and Limb makes a boxed,
 * kinematic body part.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public static class BattleScene
{
    /// <summary>
    /// These names go to layers 8 to 13 in this order: Hero is 8, Enemy 9, HeroArrow 10, EnemyArrow
    /// 11, Ground 12 and IgnoreAllExceptGround 13. The numeric layers used below and in Build
    /// depend on this order.
    /// </summary>
    static readonly string[] Layers = { "Hero", "Enemy", "HeroArrow", "EnemyArrow", "Ground", "IgnoreAllExceptGround" };
    static readonly string[] Effects = { "Blood01", "Blood02", "Blood03", "Blood01Player", "Blood02Player", "Blood03Player", "BoomEffect", "SupplyEffect", "ReliveEffect" };

    public static void Register()
    {
        for (int i = 0; i < Layers.Length; i++)
        {
            LayerMask.Define(8 + i, Layers[i]);
        }
        // Fighters are not hit by their own side's arrows (8 with 10, 9 with 11). Arrows never
        // collide with other arrows of either side (10-10, 10-11, 11-11).
        Physics2D.IgnoreLayerCollision(8, 10, true);
        Physics2D.IgnoreLayerCollision(9, 11, true);
        Physics2D.IgnoreLayerCollision(10, 10, true);
        Physics2D.IgnoreLayerCollision(10, 11, true);
        Physics2D.IgnoreLayerCollision(11, 11, true);
        // Layer 13 is made to ignore all 32 layers, including itself, except 12, the ground.
        for (int i = 0; i < 32; i++)
        {
            if (i != 12) Physics2D.IgnoreLayerCollision(13, i, true);
        }

        // Each prefab path is tied to a factory lambda. Hero objects go on layer 8 and enemy
        // objects on layer 9.
        Resources.AddPrefab("Prefab/Hero", () => RagdollPrefab<HeroRagdoll>("Hero", 8));
        Resources.AddPrefab("Prefab/Enemy", () => RagdollPrefab<EnemyRagdoll>("Enemy", 9));
        // This reads the arrow table from resources now, so Table/Arrow must load when Register
        // runs. One prefab is registered per row.
        foreach (ArrowRow row in TableManager.Instance.ArrowTable.GetRows())
        {
            // The name drops the first seven characters, the length of "Prefab/", so a row path
            // "Prefab/X" builds an object named X. Each lambda captures its own row, because
            // foreach variables are per iteration.
            Resources.AddPrefab(row.Prefab, () => ArrowPrefab(row.Prefab.Substring(7)));
        }
        foreach (string e in Effects)
        {
            // Effects are registered as empty objects that carry only their name.
            Resources.AddPrefab("Prefab/" + e, () => new GameObject(e));
        }
        Engine.AddScene("Battle", Build);
    }

    /// <summary>
    /// Creates a child with the given components and parents it without keeping its world position.
    /// It then places the child at (x, y, 0) local to the parent.
    /// </summary>
    static Transform Kid(Transform parent, string name, float x, float y, params Type[] comps)
    {
        Transform t = new GameObject(name, comps).transform;
        t.SetParent(parent, false);
        t.localPosition = new Vector3(x, y, 0);
        return t;
    }

    static Transform Limb(Transform parent, string name, float x, float y, float w, float h)
    {
        // Body parts get a w by h box and a kinematic body, so physics forces do not move them and
        // only their transforms do.
        Transform t = Kid(parent, name, x, y, typeof(BoxCollider2D), typeof(Rigidbody2D));
        t.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
        t.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        return t;
    }

    // root (PhysicsController) / XXXragdoll (Ragdoll, Animator) / body..., feet at the root's origin
    static GameObject RagdollPrefab<T>(string name, int layer) where T : Ragdoll
    {
        Transform root = new GameObject(name, typeof(PhysicsController)).transform;
        Transform rag = Kid(root, name + "ragdoll", 0, 0, typeof(Animator), typeof(T));
        // The ragdoll gets an empty clip here, so aimingClip is not null.
        rag.GetComponent<T>().aimingClip = new AnimationClip();
        // The body centre sits 2.5 above the root and is 1.6 tall, so it spans 1.7 to 3.3. The
        // legs are centred 1.6 below it at 0.9, reaching down to 0.1. The head centre is at 3.8,
        // with radius 0.5.
        Transform body = Limb(rag, "body", 0, 2.5f, 0.5f, 1.6f);
        Transform head = Kid(body, "head", 0, 1.3f, typeof(SpriteRenderer), typeof(CircleCollider2D), typeof(Rigidbody2D));
        head.GetComponent<CircleCollider2D>().radius = 0.5f;
        head.GetComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        Limb(body, "legL", -0.2f, -1.6f, 0.25f, 1.6f);
        Limb(body, "legR", 0.2f, -1.6f, 0.25f, 1.6f);
        Transform arms = Kid(body, "arms", 0, 0.5f);
        // In the arm chain, the upper arm sits 0.4 right of arms, the lower arm 0.8 further and
        // the bow 0.4 beyond that. The arrow and the two string ends are bow children.
        Transform bow = Kid(Limb(Limb(arms, "armLT", 0.4f, 0, 0.8f, 0.2f), "armLB", 0.8f, 0, 0.8f, 0.2f), "bow", 0.4f, 0, typeof(SpriteRenderer));
        Kid(bow, "arrow", 0, 0, typeof(SpriteRenderer));
        Kid(bow, "bowString1", -0.2f, 0.6f, typeof(SpriteRenderer));
        Kid(bow, "bowString2", -0.2f, -0.6f, typeof(SpriteRenderer));
        // The health bar hangs under a Platform child of the root, 5 units up, above the head's
        // top at 4.3.
        Transform health = Kid(Kid(root, "Platform", 0, 0), "Health", 0, 5);
        Kid(health, "SpriteGreen", 0, 0, typeof(SpriteRenderer));
        Kid(health, "BloodMask", 0, 0, typeof(SpriteRenderer));
        HeroRagdoll hero = rag.GetComponent<HeroRagdoll>();
        // This is true only when the T added above is a HeroRagdoll or derives from it. Only those
        // prefabs get the scarf and the two touch circles, and the circles start hidden.
        if (hero)
        {
            Kid(body, "Scarf", 0, 0.9f, typeof(Animator));
            hero.touchCircleBegin = Kid(root, "TouchCircleBegin", 0, 0, typeof(SpriteRenderer)).gameObject;
            hero.touchCircleEnd = Kid(root, "TouchCircleEnd", 0, 0, typeof(SpriteRenderer), typeof(LineRenderer)).gameObject;
            hero.touchCircleBegin.SetActive(false);
            hero.touchCircleEnd.SetActive(false);
        }
        // This runs after the touch circles are deactivated, so includeInactive true is what puts
        // them on the layer too. Every object in the prefab ends up on the same layer.
        foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.layer = layer;
        }
        return root.gameObject;
    }

    static GameObject ArrowPrefab(string name)
    {
        GameObject go = new GameObject(name, typeof(SpriteRenderer), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Arrow));
        BoxCollider2D c = go.GetComponent<BoxCollider2D>();
        c.size = new Vector2(1.2f, 0.15f);
        // Arrows use a trigger collider, so their hits come through trigger events rather than
        // physical contact.
        c.isTrigger = true;
        return go;
    }

    static void Build()
    {
        GameObject cam = new GameObject("Main Camera", typeof(Camera));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        cam.GetComponent<Camera>().orthographic = true;
        // With orthographicSize 15 the view is 30 units tall, from -15 to 15 around the camera at
        // the origin.
        cam.GetComponent<Camera>().orthographicSize = 15;
        new GameObject("BattleManager", typeof(BattleManager));
        Kid(new GameObject("Background").transform, "Background", 0, 0, typeof(SpriteRenderer));
        GameObject ground = new GameObject("Ground", typeof(BoxCollider2D));
        // Layer 12 is Ground, the one layer that layer 13 still collides with.
        ground.layer = 12;
        // The ground is a 200 by 1 box centred at -10.5, so its top surface is at y = -10.
        ground.transform.position = new Vector3(0, -10.5f, 0);
        ground.GetComponent<BoxCollider2D>().size = new Vector2(200, 1);

        Transform c = new GameObject("Canvas", typeof(RectTransform), typeof(UIBattle)).transform;
        // Each spec is "path:codes". Node creates missing parents such as Title or teach as bare
        // RectTransforms. The codes map to components: "ip" is Image plus PanelManager, "ib" is
        // Image plus Button, "t" is Text, "i" is Image and "p" is PanelManager alone.
        foreach (string s in new[]
        {
            "GamePanel:ip", "GamePanel/Title/TextTitle1:t", "GamePanel/Title/TextTitle2:t",
            "GamePanel/Score/Text (3):t", "GamePanel/Score/Text (2):t", "GamePanel/Score/TextScore1:t", "GamePanel/Score/TextScore2:t",
            "GamePanel/Arrows/TextArrow1:t", "GamePanel/Arrows/TextArrow2:t", "GamePanel/Arrows/CoinsDesc:t",
            "GamePanel/tishi:t", "GamePanel/ButtonPause:ib",
            "PausePanel:i", "PausePanel/ButtonMenu:ib", "PausePanel/ButtonContinue:ib",
            "LevelOverPanel:p", "LevelOverPanel/TextTitle:t", "LevelOverPanel/TextCoins:t", "LevelOverPanel/ImageBackground:i",
            "LevelOverPanel/ButtonNext:ib", "LevelOverPanel/ButtonRelive:ib", "LevelOverPanel/ButtonSupply:ib", "LevelOverPanel/ButtonMenu:ib",
            "EndlessOverPanel:p", "EndlessOverPanel/TextScore:t", "EndlessOverPanel/TextBestScore:t", "EndlessOverPanel/TextCoins:t",
            "EndlessOverPanel/ButtonMenu:ib", "EndlessOverPanel/ButtonRelive:ib",
            "teach/shou:i",
            "MessagePanel:i", "MessagePanel/TextTitle:t", "MessagePanel/ImageBackground:i", "MessagePanel/ButtonOK:ib"
        })
        {
            Scenes.Node(c, s);
        }
        GameObject msg = c.Find("MessagePanel").gameObject;
        // The message panel's OK button only hides the panel again.
        msg.transform.Find("ButtonOK").GetComponent<Button>().onClick.AddListener(() => msg.SetActive(false));
        // These panels start hidden, so GamePanel and teach are what shows when the scene opens.
        foreach (string p in new[] { "PausePanel", "LevelOverPanel", "EndlessOverPanel", "MessagePanel" })
        {
            c.Find(p).gameObject.SetActive(false);
        }
    }
}
