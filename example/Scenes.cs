/*
 * Builds the non-battle scenes from code and starts the local game server. Setup registers the
 * Login and Start builders and the battle scene, then replaces any running server with a new one.
 * Node is the shared tool: a "path:codes" spec names a node under a root plus one letter per
 * component to add, and missing parents are created as bare RectTransforms. BuildStart relies on
 * this, adding components to such parents and hanging item templates and coin digits under panels.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static GameServer Server;

    // component codes of a node spec "path:codes"
    static readonly Dictionary<char, Type> Kinds = new Dictionary<char, Type>
    {
        { 'i', typeof(Image) }, { 'b', typeof(Button) }, { 't', typeof(Text) }, { 'g', typeof(Toggle) },
        { 'f', typeof(InputField) }, { 'r', typeof(RawImage) }, { 'p', typeof(PanelManager) },
        { 'C', typeof(CoinsContainer) }, { 'R', typeof(UIRankItem) }, { 'S', typeof(UIStoreItem) },
        { 'H', typeof(UIHeroItem) }, { 'A', typeof(UIArrowItem) }, { 'L', typeof(UILevelItem) }, { 'V', typeof(ScrollView) }
    };

    /// <summary>
    /// These are the children of each level item, in this order. Only the first two are left
    /// active.
    /// </summary>
    static readonly string[] Parts = { "ImageSelected", "ImageLock", "ImageSingle", "ImageDualLeft", "ImageDualRight" };

    public static void Setup()
    {
        Engine.AddScene("Login", BuildLogin);
        Engine.AddScene("Start", BuildStart);
        BattleScene.Register();
        // An earlier server is stopped first, so calling Setup twice leaves one server running.
        if (Server != null) Server.Stop();
        Server = new GameServer(LoginData.GetInstance().publicKey);
        // The server listens on the port part of Utility.postURL.
        Server.Start(new Uri(Utility.postURL).Port);
    }

    // the node at path under root (missing parents made on the way), with the spec's components added
    public static GameObject Node(Transform root, string spec)
    {
        // A spec without a colon adds no components. An unknown code letter throws from the
        // dictionary lookup.
        string[] s = spec.Split(':');
        // Transform.Find takes the slash path directly and also finds inactive children.
        Transform t = root.Find(s[0]);
        if (t == null)
        {
            int k = s[0].LastIndexOf('/');
            t = new GameObject(s[0].Substring(k + 1), typeof(RectTransform)).transform;
            // The parent comes from calling Node on the path before the last slash, with no codes,
            // so "A/B/C" creates A and B as needed before C.
            t.SetParent(k < 0 ? root : Node(root, s[0].Substring(0, k)).transform, false);
        }
        // Codes are added on every call, even when the node already exists.
        if (s.Length > 1) foreach (char c in s[1]) t.gameObject.AddComponent(Kinds[c]);
        return t.gameObject;
    }

    /// <summary>
    /// This may create the node as a side effect. It returns the first T on the node.
    /// </summary>
    static T Get<T>(Transform root, string spec) where T : Component
    {
        return Node(root, spec).GetComponent<T>();
    }

    static void BuildLogin()
    {
        // The Canvas holds UILogin, whose fields are wired to the nodes made below.
        new GameObject("Main").AddComponent<Main>();
        new GameObject("UpKey").AddComponent<UpKey>();
        Transform c = new GameObject("Canvas", typeof(RectTransform)).transform;
        UILogin ui = c.gameObject.AddComponent<UILogin>();
        ui.login = Get<Button>(c, "ButtonLogin:ib");
        ui.test = Get<Text>(c, "TextTest:t");
        ui.test1 = Get<Text>(c, "TextTest1:t");
        Node(c, "BanQuanPanel:ip");
    }

    static void BuildStart()
    {
        Transform c = new GameObject("Canvas", typeof(RectTransform)).transform;
        UIStart ui = c.gameObject.AddComponent<UIStart>();
        ui.clickClip = Resources.Load<AudioClip>("AudioClip/click");
        ui.backMusic = Resources.Load<AudioClip>("AudioClip/backMusic");
        foreach (string s in new[]
        {
            "MenuPanel:ip", "MenuPanel/ButtonMode:ib", "MenuPanel/ButtonShare:ib", "MenuPanel/ButtonRank:ib",
            "MenuPanel/ButtonStore:ib", "MenuPanel/TextBest:t", "MenuPanel/ToggleSound:ig", "MenuPanel/ButtonInfo:ib",
            "MenuPanel/ButtonQuite:ib", "MenuPanel/ButtonMore:ib", "MenuPanel/nickname/Text:t",
            "InfoPanel:i", "InfoPanel/Close:ib", "InfoPanel/RawImage:r",
            "RankPanel:i", "RankPanel/Close:ib", "RankPanel/ButtonMenu:ib",
            "RankPanel/Scroll View/Viewport/Content/ImageContent:iR", "RankPanel/Scroll View/Viewport/Content/ImageContent/TextUID:t",
            "RankPanel/Scroll View/Viewport/Content/ImageContent/TextScore:t", "RankPanel/Scroll View/Viewport/Content/ImageContent/TextRank:t",
            "RankPanel/MyRank/Bg:ib", "RankPanel/MyRank/TextUID:t", "RankPanel/MyRank/Rank:t", "RankPanel/MyRank/TextScore:t",
            "StorePanel:ip", "StorePanel/ButtonMenu:ib", "StorePanel/Scroll View/Viewport/Content/StoreItem:iS",
            "ModePanel:ip", "ModePanel/ButtonMenu:ib", "ModePanel/ButtonEndless:ib", "ModePanel/ButtonEndless/ImageLock:i", "ModePanel/ButtonLevel:ib",
            "LevelPanel:ip", "LevelPanel/ButtonBack:ib", "LevelPanel/ButtonHero:ib", "LevelPanel/Scroll View:V",
            "HeroPanel:ip", "HeroPanel/ButtonArrow:ib", "HeroPanel/ButtonBack:ib", "HeroPanel/Scroll View/Viewport/Content/HeroItem:iH",
            "ArrowPanel:ip", "ArrowPanel/ButtonStart:ib", "ArrowPanel/ButtonBack:ib", "ArrowPanel/Scroll View/Viewport/Content/ArrowItem:iA",
            "MessagePanel:i", "MessagePanel/TextMessage:t", "MessagePanel/ButtonOK:ib",
            "ConfirmPanel:i", "ConfirmPanel/Back:ib", "ConfirmPanel/Confirm:ib",
            "NickNamePanel:i", "NickNamePanel/Close:ib", "NickNamePanel/Change:ib", "NickNamePanel/InputField:if"
        }) Node(c, s);
        // The nickname node already exists as the parent of its Text, so this call adds its Image
        // and Button and hooks ChangeNickName.
        Get<Button>(c, "MenuPanel/nickname:ib").onClick.AddListener(ui.ChangeNickName);

        // item templates that UIStart copies
        foreach (string item in new[] { "StorePanel/Scroll View/Viewport/Content/StoreItem", "HeroPanel/Scroll View/Viewport/Content/HeroItem", "ArrowPanel/Scroll View/Viewport/Content/ArrowItem" })
        {
            // Store, hero and arrow templates all get an icon, a name, a price button and price
            // text. Hero and arrow templates also get a description and an ImageSelected, matching
            // what UIArrowItem looks up in Awake.
            foreach (string s in new[] { "/ImageView/ImageIcon:i", "/ImageView/TextName:t", "/ButtonPrice:ib", "/ButtonPrice/TextPrice:t" }) Node(c, item + s);
            // The item paths begin with "StorePanel", so this skips only the store template.
            if (item.StartsWith("Store")) continue;
            Node(c, item + "/ImageView/TextDescription:t");
            Node(c, item + "/ImageSelected:i");
        }

        foreach (string p in new[] { "ModePanel", "LevelPanel", "HeroPanel", "ArrowPanel" })
        {
            CoinsContainer cc = Get<CoinsContainer>(c, p + "/ImageCoins:iC");
            cc.golds = new Image[5];
            // Digits are stored reversed: Digit0 goes to golds[4] and Digit4 to golds[0].
            for (int i = 0; i < 5; i++) cc.golds[4 - i] = Get<Image>(cc.transform, "Digit" + i + ":i");
        }

        // level board: 15 level buttons, each board a page of the ScrollView
        Transform board = Node(c, "LevelPanel/Scroll View/Viewport/Content/LevelBoard").transform;
        for (int i = 1; i <= 15; i++)
        {
            Transform it = Node(board, "Level" + i + ":ibL").transform;
            // ImageSelected and ImageLock start active and the three others hidden. ImageSelected
            // is then handed to the UILevelItem.
            for (int k = 0; k < 5; k++) Node(it, Parts[k] + ":i").SetActive(k < 2);
            it.GetComponent<UILevelItem>().selectedImg = it.Find("ImageSelected").gameObject;
        }
        // The ScrollView gets Content, the board's parent, which is a RectTransform because Node
        // made it with one.
        c.Find("LevelPanel/Scroll View").GetComponent<ScrollView>().content = board.parent as RectTransform;
    }
}
