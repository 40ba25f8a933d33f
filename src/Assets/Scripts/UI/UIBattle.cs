/*
 * Runs the battle screen's interface: Awake finds each widget by hierarchy path, wires the
 * buttons, and publishes the instance through the static Instance and call. Screens are switched
 * by calling CloseAllPanel and then activating one of the game, pause, level-over, endless-over or
 * message panels. The battle and save state live in BattleManager.Instance and UserData.Instance,
 * and this class reads and writes both. When a round ends, the menu or next button moves the
 * round's coins into UserData.coinNotPost, and a coroutine then resets Time.timeScale, kills all
 * tweens, and loads either the Start or the Battle scene. A tip line rotates every five seconds,
 * and a tutorial hand slides across the screen in Update.
 */
using DG.Tweening;
using LitJson;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIBattle : MonoBehaviour
{
    /// <summary>
    /// Awake sets this to ShowMessage, so other code can open the message box without holding a
    /// reference; the parameters match ShowMessage's text, share-frame flag and OK callback.
    /// </summary>
    public static UnityAction<string, bool, UnityAction> call;
    /// <summary>
    /// ShowLevelPanel invokes this without a null check, so it must be assigned before any level
    /// ends.
    /// </summary>
    public static UnityAction UIBattleHideTouch;

    /// <summary>
    /// This is run when the message box OK is pressed. Every ShowMessage call replaces it, and a
    /// null there clears any callback still pending.
    /// </summary>
    private UnityAction UIBattleCallBack;
    /// <summary>
    /// Update runs this once when Utility.isTimeUpdatePosted turns true, then sets it back to null.
    /// </summary>
    private UnityAction TimeUpdateCall;
    #region field
    /// <summary>
    /// This is the level table's row count, used as the last level id: the next-level button needs
    /// levelId &lt; levCount, and JumpToNext clamps to it.
    /// </summary>
    private int levCount;

    private GameObject bg;
    private string saveScoreURL = Utility.postURL + "savescore";
    private string updateScoreURL = Utility.postURL + "updatescore";

    // 界面部件
    private GameObject gamePanel;
    private Text gamePanelTitle1;
    private Text gamePanelTitle2;
    private Text gamePanelScoreName1;
    private Text gamePanelScoreName2;
    private Text gamePanelScore1;
    private Text gamePanelScore2;
    private Text tishi;
    /// <summary>
    /// This indexes tishiText; Timer cycles it through 0 to 3.
    /// </summary>
    private int tishiIndex;
    private RectTransform gamePlanelScoreRect1;
    private RectTransform gamePlanelScoreRect2;
    private Text gamePanelArrows1;
    private Text gamePanelArrows2;
    private Text gamePanleCoinsDesc;

    private GameObject pausePanel;

    private GameObject endlessOverPanel;
    private Text endlessPanelScore;
    private Text endlessPanelBestScore;
    private Text endlessPanelCoins;
    private Button endlessBtn;

    private GameObject levelOverPanel;
    private Text levelPanelTitle;
    private Text levelPanelCoins;
    private Image levelPanelBg;
    private Button levelBtn;
    private Button levelNext;

    private RectTransform buttonLevelMenuTFM;
    private GameObject buttonLevelNext;
    private GameObject buttonLevelSupply;
    private GameObject buttonLevelRelive;
    public GameObject teach;

    private Button supplyBtn;

    private Image shou3;
    /// <summary>
    /// _from and _target are the end points of the tutorial hand's slide, in screen pixels. shou
    /// sets them, and they stay zero until it runs.
    /// </summary>
    private Vector2 _target;
    private Vector2 _from;
    private float _moveTime = 1.5f;
    private float _timeCount = 0f;

    private GameObject messagePanel;
    private Text TitleText;
    private Image messageBg;
    /// <summary>
    /// Timer wraps the index with % 4, so this array must keep exactly four entries.
    /// </summary>
    private string[] tishiText = { "爆头可一击致命！", "合理调整角度力度，可提高命中率！",
        "弓箭用完别担心，自动购买补充！" , "弓箭是抛物线轨迹，瞄准时可抬高点!"};

    public AudioClip clickClip;

    /// <summary>
    /// This is set once a share has granted a free revive, which blocks a second share revive in
    /// the same round. ButtonNext_Click resets it.
    /// </summary>
    private bool m_IsRelive;
    /// <summary>
    /// This is true only when a level was won and a later level exists. LevelButtonMenu_Click then
    /// moves the round's coins into coinNotPost.
    /// </summary>
    private bool m_IsSuccess;
    #endregion

    #region Property
    public static UIBattle Instance { get; set; }
    #endregion

    #region UI Functions
    void Awake()
    {
        // If an older instance is still alive, its whole GameObject is destroyed so that Instance
        // and call point only at the newest screen.
        if (Instance)
        {
            Destroy(Instance.gameObject);
        }

        Instance = this;
        m_IsRelive = false;

        levCount = TableManager.Instance.LevelTable.RowCount;
        bg = GameObject.Find("Background/Background");
        FindCtrl();
        // call is assigned after FindCtrl, because ShowMessage needs messagePanel, TitleText and
        // messageBg to be found first.
        call = ShowMessage;

        // For level ids above 40 the scene's background object is hidden.
        if (UserData.Instance.mode == BattleMode.LEVEL && UserData.Instance.levelId > 40)
        {
            bg.SetActive(false);
        }
    }

    void Update()
    {
        // The flag is consumed even when no callback is set. The early return also skips the
        // tutorial animation for that frame.
        if (Utility.isTimeUpdatePosted)
        {
            Utility.isTimeUpdatePosted = false;
            if (TimeUpdateCall == null) return;
            TimeUpdateCall();
            TimeUpdateCall = null;
        }
        if (teach.activeSelf)
        {
            _timeCount += Time.deltaTime;
            // Lerp clamps t at 1. The hand moves 100 px left from _from to _target across the 1.5
            // s of _moveTime.
            shou3.transform.position = Vector2.Lerp(_from, _target, _timeCount / _moveTime);
            // The position is x = target + 100·(1 − t), which falls below target + 2 once t >
            // 0.98, about 1.47 s in; it then jumps back to _from and the slide loops. Before shou
            // runs, both points are zero, so the hand stays at the origin.
            if (shou3.transform.position.x < _target.x + 2)
            {
                shou3.transform.position = _from;
                _timeCount = 0;
            }
        }
    }

    void Start()
    {
        // SetTitle runs here rather than in Awake; Start is called after every Awake, and
        // ShowLevelPanel and the analytics call read gamePanelTitle1.
        SetTitle();
        gamePanel.SetActive(true);
        pausePanel.SetActive(false);
        levelOverPanel.SetActive(false);
        endlessOverPanel.SetActive(false);
        SDK.TDGuanQia(0, gamePanelTitle1.text, string.Empty);
        // A stored value of 0 for "teach" means the tutorial is shown; any other value hides it.
        // Nothing in this class writes that key.
        int teach_value = PlayerPrefs.GetInt("teach", 0);
        if (teach_value == 0)
        {
            // Invoke finds shou by its name string, so renaming the method silently stops the
            // tutorial from being placed.
            Invoke("shou", 0.5f);
        }
        else
        {
            teach.SetActive(false);
        }
    }

    private void shou()
    {
        int teach_value = PlayerPrefs.GetInt("teach", 0);
        if (teach_value == 0)
        {
            // The hero's world position is mapped to pixels: 1920/50 px per unit on x, 1080/30 on
            // y, with world zero at (960, 540), then shifted by (−100, −200). For a hero at (−10,
            // −5): x = 960 − 384 − 100 = 476 and y = 540 − 180 − 200 = 160.
            shou3.transform.position = new Vector2(960 + BattleManager.Instance.HeroRagdoll.transform.position.x * 1920 / 50 - 100, 540 + BattleManager.Instance.HeroRagdoll.transform.position.y * 1080 / 30 - 200);
            _target = shou3.transform.position;
            // The start point is 100 px to the right, so the hand slides left onto _target.
            _from = new Vector2(_target.x + 100, _target.y);
            Debug.Log("---------------------------------" + _target);
        }
    }

    /// <summary>
    /// Each path must match the prefab hierarchy exactly. A missing child makes Find return null,
    /// and the GetComponent call after it throws.
    /// </summary>
    private void FindCtrl()
    {
        Transform t = transform;
        //游戏界面
        gamePanel = t.Find("GamePanel").gameObject;
        gamePanelTitle1 = t.Find("GamePanel/Title/TextTitle1").GetComponent<Text>();
        gamePanelTitle2 = t.Find("GamePanel/Title/TextTitle2").GetComponent<Text>();
        gamePanelScoreName1 = t.Find("GamePanel/Score/Text (3)").GetComponent<Text>();
        gamePanelScoreName2 = t.Find("GamePanel/Score/Text (2)").GetComponent<Text>();
        gamePanelScore1 = t.Find("GamePanel/Score/TextScore1").GetComponent<Text>();
        gamePanelScore2 = t.Find("GamePanel/Score/TextScore2").GetComponent<Text>();

        gamePanelArrows1 = t.Find("GamePanel/Arrows/TextArrow1").GetComponent<Text>();
        gamePanelArrows2 = t.Find("GamePanel/Arrows/TextArrow2").GetComponent<Text>();
        gamePanleCoinsDesc = t.Find("GamePanel/Arrows/CoinsDesc").GetComponent<Text>();

        gamePlanelScoreRect1 = t.Find("GamePanel/Score/TextScore1").GetComponent<RectTransform>();
        gamePlanelScoreRect2 = t.Find("GamePanel/Score/TextScore2").GetComponent<RectTransform>();

        //提示文字
        tishiIndex = 0;
        tishi = t.Find("GamePanel/tishi").GetComponent<Text>();
        // This starting text is tishiText[3] while tishiIndex is 0, so the first Timer tick shows
        // entry 1; the order is 3, 1, 2, 3, 0, and then repeats.
        tishi.text = "弓箭是抛物线轨迹，瞄准时可抬高点!";
        // Timer reschedules itself, and Invoke runs on scaled time, so the tip rotation stops
        // while the game is paused.
        Invoke("Timer", 5);
        t.Find("GamePanel/ButtonPause").GetComponent<Button>().onClick.AddListener(ButtonPause_Click);

        //游戏暂停
        pausePanel = t.Find("PausePanel").gameObject;
        t.Find("PausePanel/ButtonMenu").GetComponent<Button>().onClick.AddListener(ButtonMenu_Click);
        t.Find("PausePanel/ButtonContinue").GetComponent<Button>().onClick.AddListener(ButtonContinue_Click);

        //任务结束（失败或闯关）、无尽结束
        levelOverPanel = t.Find("LevelOverPanel").gameObject;

        endlessPanelScore = t.Find("EndlessOverPanel/TextScore").GetComponent<Text>();
        endlessPanelBestScore = t.Find("EndlessOverPanel/TextBestScore").GetComponent<Text>();
        endlessPanelCoins = t.Find("EndlessOverPanel/TextCoins").GetComponent<Text>();
        endlessBtn = t.Find("EndlessOverPanel/ButtonMenu").GetComponent<Button>();
        endlessBtn.onClick.AddListener(EndlessButtonMenu_Click);
        // Reviving from the endless panel costs 40 coins, taken locally. With too few coins, a
        // message is shown, the store flag is set, and SupplyClose leaves the scene after 0.5 s.
        t.Find("EndlessOverPanel/ButtonRelive").GetComponent<Button>().onClick.AddListener(() =>
        {
            if (UserData.Instance.coins >= 40)
            {
                UserData.Instance.coins -= 40;
                ButtonRelive_Click();
            }
            else
            {
                ShowMessage("金币不足，无法补给");
                Invoke("SupplyClose", 0.5f);
                UserData.Instance.isOpenStroe = true;
            }
        });
        endlessOverPanel = t.Find("EndlessOverPanel").gameObject;

        levelPanelTitle = t.Find("LevelOverPanel/TextTitle").GetComponent<Text>();
        levelPanelCoins = t.Find("LevelOverPanel/TextCoins").GetComponent<Text>();
        levelPanelBg = t.Find("LevelOverPanel/ImageBackground").GetComponent<Image>();

        // 教学
        shou3 = t.Find("teach/shou").GetComponent<Image>();

        teach = t.Find("teach").gameObject;
        buttonLevelNext = t.Find("LevelOverPanel/ButtonNext").gameObject;
        buttonLevelRelive = t.Find("LevelOverPanel/ButtonRelive").gameObject;

        buttonLevelSupply = t.Find("LevelOverPanel/ButtonSupply").gameObject;

        //监听3个按键
        supplyBtn = t.Find("LevelOverPanel/ButtonSupply").GetComponent<Button>();
        // This is kept as a RectTransform so ShowLevelPanel can move the menu button once the last
        // level is cleared.
        buttonLevelMenuTFM = t.Find("LevelOverPanel/ButtonMenu") as RectTransform;
        // These are only defaults; ShowLevelPanel sets all three buttons again for each outcome.
        buttonLevelNext.SetActive(true);
        buttonLevelRelive.SetActive(false);
        buttonLevelSupply.SetActive(false);
        levelBtn = t.Find("LevelOverPanel/ButtonMenu").GetComponent<Button>();
        levelBtn.onClick.AddListener(LevelButtonMenu_Click);

        levelNext = t.Find("LevelOverPanel/ButtonNext").GetComponent<Button>();
        levelNext.onClick.AddListener(ButtonNext_Click);

        // This is the same 40-coin revive rule as on the endless panel.
        buttonLevelRelive.GetComponent<Button>().onClick.AddListener(() =>
        {
            if (UserData.Instance.coins >= 40)
            {
                UserData.Instance.coins -= 40;
                ButtonRelive_Click();
            }
            else
            {
                ShowMessage("金币不足，无法补给");
                Invoke("SupplyClose", 0.5f);
                UserData.Instance.isOpenStroe = true;
            }
        });
        supplyBtn.onClick.AddListener(ButtonSupply_Click);

        //提示
        messagePanel = t.Find("MessagePanel").gameObject;
        TitleText = t.Find("MessagePanel/TextTitle").GetComponent<Text>();
        messageBg = t.Find("MessagePanel/ImageBackground").GetComponent<Image>();

        // Each Button inside MessagePanel, whatever its label, closes the box and runs the pending
        // callback.
        Button[] buttonMessages = messagePanel.GetComponentsInChildren<Button>();
        for (int i = 0; i < buttonMessages.Length; i++)
        {
            buttonMessages[i].onClick.AddListener(ButtonMsgOK_Click);
        }

        // Both calls below read BattleManager.Instance and UserData.Instance, so those must exist
        // before this Awake runs.
        ChangeCoinsShow();
        SetScore(0);
    }

    private void Timer()
    {
        tishiIndex = (tishiIndex + 1) % 4;
        tishi.text = tishiText[tishiIndex];
        Invoke("Timer", 5);
    }

    /// <summary>
    /// 提示框 确定
    /// </summary>
    private void ButtonMsgOK_Click()
    {
        // The panel is hidden before the callback runs, so the callback is free to open other
        // panels, as the share revive does.
        messagePanel.SetActive(false);
        AudioManager.Instance.PlaySound(clickClip);
        if (UIBattleCallBack != null)
        {
            UIBattleCallBack();
        }
    }

    /// <summary>
    /// 复活，暂时使用
    /// </summary>
    private void ButtonRelive_Click()
    {
        // No coins are charged here; the revive button lambdas charge 40 first, while the share
        // path revives for free.
        CloseAllPanel();
        gamePanel.SetActive(true);
        BattleManager.Instance.Relive();
        SetScore(0);
        SDK.FuHuo();
    }

    /// <summary>
    /// 补充弹药
    /// </summary>
    private void ButtonSupply_Click()
    {
        // This path charges 20 coins locally and does not contact the server.
        if (UserData.Instance.coins >= 20)
        {
            CloseAllPanel();
            gamePanel.SetActive(true);
            UserData.Instance.coins -= 20;
            SetScore(0);
            BattleManager.Instance.Supply();
            // The button is re-enabled in case ReadyForSupply disabled it.
            supplyBtn.interactable = true;
        }
        else
        {
            ShowMessage("金币不足，无法补给");
            Invoke("SupplyClose", 0.5f);
            UserData.Instance.isOpenStroe = true;
        }
    }

    private void SupplyClose()
    {
        // The exit route depends on the mode: level mode drops pending coins and loads Start,
        // while endless mode may first save a new best score.
        if (UserData.Instance.mode == BattleMode.LEVEL)
        {
            ButtonMenu_Click();
        }
        else
        {
            EndlessButtonMenu_Click();
        }
    }

    /// <summary>
    /// This is the server-backed supply. The button stays disabled until an outcome is known. If
    /// the timestamp is invalid, it logs in again and checks once more before posting.
    /// </summary>
    private IEnumerator ReadyForSupply()
    {
        AudioManager.Instance.PlaySound(clickClip);
        supplyBtn.interactable = false;
        Utility.CheckTimeStamp();
        ShowMessage("<color=#FF8C00>请稍候......</color>");
        if (!Utility.isTimeValid)
        {
            // This handler is installed before the login post, so a network failure re-enables the
            // button and reports it.
            Utility.DealWWWError = () =>
           {
               supplyBtn.interactable = true;
               ShowMessage("<color=red>连接服务器异常，补给失败。</color>");
           };
            yield return StartCoroutine(Utility.PostLoginService());
        }

        if (Utility.isTimeValid)
        {
            yield return StartCoroutine(PostSupplyService());
        }
        else
        {
            supplyBtn.interactable = true;
            yield break;
        }
    }

    /// <summary>
    /// The value is negative because it is both sent as coincount and added to coins: −20 takes 20
    /// coins away.
    /// </summary>
    public int supplyCost = -20;

    private IEnumerator PostSupplyService()
    {
        // isPost starts the PostTimer timeout, and OnTimeUp reports it. Both are cleared as soon
        // as the response arrives.
        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = () =>
        {
            ShowMessage("<color=red>请求补给失败，服务器无响应。</color>。");
            supplyBtn.interactable = true;
        };
        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("equipmentid", -1);
        form.AddField("coincount", supplyCost);

        using (WWW www = new WWW(UIStart.ItemURL, form))
        {
            yield return www;

            PostTimer.Instance.isPost = false;
            PostTimer.Instance.timer = 0;

            if (www.error != null)
            {
                print(www.error);
                ShowMessage("<color=red>请求补给失败,请检查你的网络。</color>");
                supplyBtn.interactable = true;
            }
            else
            {
                try
                {
                    JsonData resultData = JsonMapper.ToObject(www.text);

                    // The reply must have status equal to "SUCCESS". A missing or non-string field
                    // throws, and the catch shows the exception text.
                    if ((string)resultData["status"] != "SUCCESS")
                    {
                        ShowMessage("<color=red>服务器连接异常，请求补给失败</color>。" + (string)resultData[1]);
                        supplyBtn.interactable = true;
                    }
                    else
                    {
                        CloseAllPanel();
                        gamePanel.SetActive(true);
                        ShowMessage("补给成功，扣除20金币币。");
                        // Coins and arrows change only after the server has confirmed.
                        UserData.Instance.coins += supplyCost;
                        SetScore(0);
                        BattleManager.Instance.Supply();
                        supplyBtn.interactable = true;
                    }
                }
                catch (System.Exception ex)
                {
                    ShowMessage(ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// 重玩，暂时使用
    /// </summary>
    private void ButtonReplay_Click()
    {
        Time.timeScale = 1f;
        // Tweens are killed before the scene reloads, and the time scale is restored, because a
        // pause would otherwise carry into the new scene.
        DOTween.KillAll();
        SceneManager.LoadScene("Battle");
        AudioManager.Instance.PlaySound(clickClip);
    }

    /// <summary>
    /// 下一关
    /// </summary>
    private void ButtonNext_Click()
    {
        if (BattleManager.Instance.coins != 0)
        {
            // The round's coins are added to the pending total and cleared from the battle, so
            // they are not counted twice.
            UserData.Instance.coinNotPost += BattleManager.Instance.coins;
            BattleManager.Instance.coins = 0;
        }
        m_IsRelive = false;
        AudioManager.Instance.PlaySound(clickClip);
        levelNext.interactable = false;
        Utility.CheckTimeStamp();

        // With isNext true, PostCoinService calls JumpToNext and then sets coinNotPost to 0.
        StartCoroutine(PostCoinService(JumpToNext, true));
    }

    /// <summary>
    /// 暂停
    /// </summary>
    private void ButtonPause_Click()
    {
        // A time scale of 0 freezes physics, the Invoke-based tip timer and scaled tweens until
        // Continue or a scene load sets it back to 1.
        Time.timeScale = 0f;
        CloseAllPanel();
        pausePanel.SetActive(true);
        AudioManager.Instance.PlaySound(clickClip);

        //SDK
        SDK.PauseGame();
    }

    /// <summary>
    /// 继续
    /// </summary>
    private void ButtonContinue_Click()
    {
        Time.timeScale = 1f;
        CloseAllPanel();
        gamePanel.SetActive(true);
        AudioManager.Instance.PlaySound(clickClip);
    }

    /// <summary>
    /// 显示闯关结束面板
    /// </summary>
    /// <param name="win"></param>
    /// <param name="score"></param>
    /// <param name="coins"></param>
    public void ShowLevelPanel(bool win, bool isDead, int score, int coins)
    {
        CloseAllPanel();
        levelOverPanel.SetActive(true);
        levelPanelTitle.text = win ? "闯关成功" : "闯关失败";
        UIBattleHideTouch();
        if (win)
        {
            levelPanelBg.sprite = Resources.Load<Sprite>("Texture2D/Breakthrough_successframe");
            levelPanelCoins.text = string.Format("获得金币: <color=#FF8E00>{0}</color>", coins);
            buttonLevelRelive.SetActive(false);
            buttonLevelSupply.SetActive(false);
            // levelId < levCount means another level exists. On the last level, Next is hidden and
            // the menu button moves to (0, −130) to take its place.
            if (UserData.Instance.levelId < levCount)
            {
                m_IsSuccess = true;
                buttonLevelNext.SetActive(true);
            }
            else
            {
                m_IsSuccess = false;
                buttonLevelMenuTFM.anchoredPosition = new Vector2(0, -130);
                buttonLevelNext.SetActive(false);
            }
            //闯关通过
            SDK.TDGuanQia(1, gamePanelTitle1.text, string.Empty);
        }
        else
        {
            buttonLevelNext.SetActive(false);

            if (isDead)
            {
                levelPanelBg.sprite = Resources.Load<Sprite>("Texture2D/Breakthrough_failureframe");
                levelPanelCoins.text = "<color=red>英 雄 战 死</color>";
                buttonLevelRelive.SetActive(true);
                buttonLevelSupply.SetActive(false);
                //闯关失败
                SDK.TDGuanQia(1, gamePanelTitle1.text, "英雄战死");
            }
            else
            {
                levelPanelBg.sprite = Resources.Load<Sprite>("Texture2D/Breakthrough_failureframe");
                levelPanelCoins.text = "<color=red>弹 药 耗 尽</color>";
                buttonLevelRelive.SetActive(false);
                buttonLevelSupply.SetActive(true);
                SDK.TDGuanQia(1, gamePanelTitle1.text, "弹药耗尽");
            }
        }
    }

    /// <summary>
    /// 显示无尽结束界面
    /// </summary>
    /// <param name="score"></param>
    /// <param name="coins"></param>
    public void ShowEndlessPanel(int score, int coins)
    {
        // The best score shown is the stored value from before this run; EndlessButtonMenu_Click
        // saves a new best only when the menu is pressed.
        CloseAllPanel();
        endlessOverPanel.SetActive(true);
        endlessPanelScore.text = string.Format("当前得分: <color=#00EE00>{0}</color>", score);
        endlessPanelBestScore.text = string.Format("历史最高: <color=#00EEEE>{0}</color>", UserData.Instance.bestScore);
        endlessPanelCoins.text = string.Format("获得金币: <color=#FF8E00>{0}</color>", coins);
    }

    /// <summary>
    /// 关闭所有面板
    /// </summary>
    private void CloseAllPanel()
    {
        // The message panel closes too, so any message open when a panel switches is dropped. The
        // tutorial object is not touched.
        gamePanel.SetActive(false);
        pausePanel.SetActive(false);
        levelOverPanel.SetActive(false);
        endlessOverPanel.SetActive(false);
        messagePanel.SetActive(false);
    }

    /// <summary>
    /// 按钮，退出至主界面
    /// </summary>
    private void ButtonMenu_Click()
    {
        Time.timeScale = 1f;
        DOTween.KillAll();
        // Pending coins are discarded rather than posted when this direct exit is used.
        UserData.Instance.coinNotPost = 0;
        SceneManager.LoadScene("Start");
        AudioManager.Instance.PlaySound(clickClip);
    }

    private void ButtonShare_Click()
    {
        // A share revive is allowed once per round. When the share succeeds, the message's OK
        // button triggers ButtonRelive_Click.
        if (!m_IsRelive)
        {
            PlatformPlugins.Instance().Plugins.SDKShare(
            "魔性小游戏再度来袭，欢迎来战！",
            "我在火柴人射手获得了" + BattleManager.Instance.score + "分。",
            LoginData.GetInstance().userID,
            PlatformType.PlatformTypeYSBridge,
            (int)ShareContentType.UnknowShareType_media
            , (PayResult p) =>
            {
                if (p == PayResult.PayResultSuccess)
                {
                    m_IsRelive = true;
                    ShowMessage("<color=#FF8C00>分享成功，关闭提示框复活。</color>", true, ButtonRelive_Click);
                }
                else
                {
                    ShowMessage("<color=red>分享未成功</color>", true);
                }
            });
        }
        else
        {
            ShowMessage("本局已经复活，无法复活！", true);
            Invoke("SupplyClose", 0.5f);
        }

    }

    // 设置关卡上方的关卡名称等
    /// <summary>
    /// 设置标题的字
    /// </summary>
    public void SetTitle()
    {
        if (UserData.Instance.mode == BattleMode.LEVEL)
        {
            // Level mode shows the name from the level table row for levelId; both title texts get
            // the same value.
            LevelRow lev = TableManager.Instance.LevelTable.GetRow(UserData.Instance.levelId);
            gamePanelTitle1.text = lev.Name;
            gamePanelTitle2.text = lev.Name;
        }
        else
        {
            gamePanelTitle1.text = "无尽模式";
            gamePanelTitle2.text = "无尽模式";
        }
    }

    /// <summary>
    /// 设置分数
    /// </summary>
    /// <param name="score"></param>
    public void SetScore(int score)
    {
        // In level mode the argument is ignored and the player's coin total is shown, which is why
        // callers pass 0 after a coin change.
        string s = score.ToString();
        if (UserData.Instance.mode == BattleMode.LEVEL)
        {
            s = UserData.Instance.coins + string.Empty;
            gamePanelScoreName1.text = "剩余金币:";
            gamePanelScoreName2.text = "剩余金币:";
        }
        else
        {
            gamePanelScoreName1.text = "得分:";
            gamePanelScoreName2.text = "得分:";
        }
        gamePanelScore1.text = s;
        gamePanelScore2.text = s;
    }

    /// <summary>
    /// 设置箭矢数量
    /// </summary>
    /// <param name="num"></param>
    public void SetArrows(int num)
    {
        // Counts above 10000 are shown as ∞. Only the second text turns red, at zero or below.
        string s = num > 10000 ? "∞" : num.ToString();
        gamePanelArrows1.text = s;
        gamePanelArrows2.text = s;
        gamePanelArrows2.color = num > 0 ? Color.white : Color.red;
    }

    /// <summary>
    /// 设置消息框显示状态
    /// </summary>
    /// <param name="msg"></param>
    public void ShowMessage(string msg, bool isShare = false, UnityAction callBack = null)
    {
        if (isShare)
        {
            messageBg.sprite = Resources.Load<Sprite>("Texture2D/Share_frame");
        }
        else
        {
            messageBg.sprite = Resources.Load<Sprite>("Texture2D/prompt_frame");
        }
        messagePanel.SetActive(true);
        TitleText.text = msg;
        // Any callback still waiting is overwritten, including by a null when none is given.
        UIBattleCallBack = callBack;
    }
    #endregion

    private void EndlessButtonMenu_Click()
    {
        if (BattleManager.Instance.coins != 0)
        {
            UserData.Instance.coinNotPost += BattleManager.Instance.coins;
            BattleManager.Instance.coins = 0;
        }
        m_IsSuccess = false;
        // Only a new best score takes the save path. Otherwise m_IsSuccess is false, so
        // LevelButtonMenu_Click uses the pending coins already added above.
        if (UserData.Instance.bestScore < BattleManager.Instance.score)
        {
            StartCoroutine(ReadyForPostScore());
        }
        else
        {
            LevelButtonMenu_Click();
        }
    }

    /// <summary>
    /// 保存最高分后返回主界面
    /// </summary>
    private IEnumerator ReadyForPostScore()
    {
        AudioManager.Instance.PlaySound(clickClip);
        endlessBtn.interactable = false;
        Utility.CheckTimeStamp();

        yield return StartCoroutine(PostScoreService());

        // With a score of 0 the scene loads directly. Otherwise PostCoinService with isNext false
        // also loads Start, then zeroes coinNotPost.
        if (BattleManager.Instance.score == 0)
        {
            Time.timeScale = 1f;
            DOTween.KillAll();
            SceneManager.LoadScene("Start");
            yield break;
        }

        StartCoroutine(PostCoinService(JumpToNext));
    }

    private IEnumerator PostScoreService()
    {
        // WaitForSeconds(0) still yields, so the save runs on a later frame.
        yield return new WaitForSeconds(0);
        try
        {
            UserData.Instance.bestScore = BattleManager.Instance.score;
            UserData.Instance.SaveData();
        }
        catch (System.Exception ex)
        {
            ShowMessage(ex.Message);
        }

    }

    /// <summary>
    /// 播放按钮声音，更新金币
    /// </summary>
    private void LevelButtonMenu_Click()
    {
        // After a win, the round's coins replace coinNotPost rather than adding to it.
        if (m_IsSuccess && BattleManager.Instance.coins != 0)
        {
            UserData.Instance.coinNotPost = BattleManager.Instance.coins;
            BattleManager.Instance.coins = 0;
        }
        // When there are no coins to settle, this skips the disabled button and the coroutine and
        // goes straight to the menu.
        if (UserData.Instance.coinNotPost == 0 && BattleManager.Instance.coins == 0)
        {
            ButtonMenu_Click();
            return;
        }
        AudioManager.Instance.PlaySound(clickClip);
        levelBtn.interactable = false;
        Utility.CheckTimeStamp();

        StartCoroutine(PostCoinService(JumpToNext));
    }

    /// <summary>
    /// 进入下一关或返回主界面，并重置未上传金币
    /// </summary>
    private IEnumerator PostCoinService(UnityAction backFuc, bool isNext = false)
    {
        // The coroutine waits a frame, then either advances the level or loads Start. coinNotPost
        // is still reset, because LoadScene only takes effect later in the frame.
        yield return new WaitForSeconds(0);
        if (isNext)
        {
            JumpToNext();
        }
        else
        {
            Time.timeScale = 1f;
            DOTween.KillAll();
            SceneManager.LoadScene("Start");
        }
        //重置
        UserData.Instance.coinNotPost = 0;

    }

    /// <summary>
    /// 进入下一界面
    /// </summary>
    private void JumpToNext()
    {
        Time.timeScale = 1f;
        DOTween.KillAll();
        // The level id is clamped to the last level. With 50 levels, levelId 50 becomes 51 and is
        // set back to 50, so that level replays. It is saved before the Battle scene reloads.
        UserData.Instance.levelId++;
        if (UserData.Instance.levelId > levCount)
        {
            UserData.Instance.levelId = levCount;
        }
        UserData.Instance.SaveData();
        SceneManager.LoadScene("Battle");
    }

    public void ChangeCoinsShow()
    {
        if (UserData.Instance.mode == BattleMode.LEVEL)
        {
            if (BattleManager.Instance.levRow != null)
            {
                int showCoins = 0;
                // Levels below maxLevel have already been cleared, so they show NextCoins; the
                // current frontier level shows Coins. Endless mode shows the running battle total
                // instead.
                if (BattleManager.Instance.levRow.Id < UserData.Instance.maxLevel)
                {
                    showCoins = BattleManager.Instance.levRow.NextCoins;
                }
                else
                {
                    showCoins = BattleManager.Instance.levRow.Coins;
                }
                gamePanleCoinsDesc.text = "本关奖励金币：" + showCoins;
            }
        }
        else
        {
            gamePanleCoinsDesc.text = "金币：" + BattleManager.Instance.coins;
        }
    }
}
