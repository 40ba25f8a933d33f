/*
 * Runs the start-menu scene's UI: it finds and wires every panel under this object, switches
 * between them, and fills the rank, store, level, hero and arrow lists from local tables or from
 * POST requests to endpoints under Utility.postURL. Panels share one pattern: CloseAllPanel hides
 * everything, then one panel is shown and a coroutine fills it. Coins, best score, owned items and
 * selections live in UserData.Instance, and SetCoins redraws the coin digits on every panel
 * registered in coinList. Network coroutines set PostTimer.Instance.isPost plus a timeout handler
 * before each request and clear it when the reply arrives. Errors are reported through the one
 * shared message panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class UIStart : MonoBehaviour
{
    /// <summary>
    /// Endpoint addresses are built once per instance by appending an endpoint path to
    /// Utility.postURL, so they follow whatever base address Utility holds when this object is
    /// created.
    /// </summary>
    public static string ItemURL = Utility.postURL + "saveusercoinpaySendGift";
    private string StoreURL = Utility.postURL + "getlogintoken";
    private string StartURL = Utility.postURL + "searchUserequipment";
    private string ShareTimesURL = Utility.postURL + "findUserTodayShareInfo";
    private string ShareURL = Utility.postURL + "shareResult";
    private string RankURL = Utility.postURL + "getscore";
    private string PaySuccessToService_IOS = Utility.postURL + "iosnotify";

    /// <summary>
    /// One-shot callback that Update runs after Utility.isTimeUpdatePosted turns true; OrderBack
    /// sets it so the coin refresh waits for a token refresh.
    /// </summary>
    private UnityAction TimeUpdateCall;

    /// <summary>
    /// Endless mode unlocks only when UserData.Instance.maxLevel is strictly greater than this
    /// value: with 10, a max level of 10 stays locked and 11 unlocks.
    /// </summary>
    public int endlessLimit = 10;
    private GameObject heroObject;

    public AudioClip clickClip;
    public AudioClip backMusic;

    /// <summary>
    /// Static flag shared by every instance; when true, the hero and arrow loaders reset the chosen
    /// id to -1, and ReadyForPostHero runs PostStartService before allowing a purchase.
    /// </summary>
    public static bool isPostFailed = false;

    private GameObject menuPanel;
    private Text bestText;
    private Toggle toggleSound;
    private GameObject rankPanel;
    private RectTransform rankContentTFM;
    private GameObject prefabRankItem;
    private Text myRankCount;
    private Text myRankId;
    private Text myRankScore;
    private Button myRankBtn;
    private Button returnBtn;
    private Button rankBtn;

    private GameObject modePanel;
    private GameObject endlessLockObject;
    private Button modeBtn;

    private Button shareBtn;

    private GameObject storePanel;
    private RectTransform storeContentTFM;
    private GameObject prefabStoreItem;

    private GameObject levelPanel;
    private RectTransform levelContentTFM;
    private GameObject prefabLevelBoard;

    private GameObject heroPanel;
    private RectTransform heroContentTFM;
    private GameObject prefabHeroItem;

    private GameObject arrowPanel;
    private RectTransform arrowContentTFM;
    private GameObject prefabArrowItem;

    private GameObject messagePanel;
    private Text messageText;

    private GameObject confirmPanel;
    private Button confirmBtn;

    /// <summary>
    /// Callback run by the message panel's OK buttons; each ShowMessage call replaces it, and a
    /// call without a callback clears it.
    /// </summary>
    private UnityAction UIStartCallBack;

	//昵称编辑面板
	GameObject m_NickNamePanel;
	/// <summary>
	/// Label on the menu panel that shows the current nickname from LoginData.
	/// </summary>
	Text m_nickName;
	/// <summary>
	/// Input field read by ChangeN; ChangeNickName clears it each time the nickname panel opens.
	/// </summary>
	InputField m_nickNameIF;

    /// <summary>
    /// Share-count state: -1 means no reply yet, 0 means a coin-earning share is still allowed, 1
    /// means today's limit has been reached; it is reset to -1 after each use so a stale answer is
    /// never reused.
    /// </summary>
    private int ShareTimes = -1;

    /// <summary>
    /// Horizontal distance in UI units between neighbouring hero or arrow items, used to work out
    /// where to scroll so the selected item is visible.
    /// </summary>
    public int scrollViewStep = 626;

    /// <summary>
    /// Every coin display that SetCoins updates, filled in FindCtrl in order: mode, level, hero,
    /// then arrow panel.
    /// </summary>
    private List<CoinsContainer> coinList = new List<CoinsContainer>();
    /// <summary>
    /// Prefix of the digit sprite names under Resources; a digit is appended, so the digit 7 loads
    /// "Texture2D/Level_g7".
    /// </summary>
    private string coinPath = "Texture2D/Level_g";
	/// <summary>
	/// FindCtrl runs here, in Awake, so every panel reference and the coin list exist before Start
	/// or any click handler uses them.
	/// </summary>
	void Awake()
	{		
		FindCtrl ();

		GameObject moreBtn = transform.Find ("MenuPanel/ButtonMore").gameObject;
		// The More button is visible only when the SDK says the more-games entry should be shown.
		moreBtn.SetActive (SDK.IsShowMoreGame ());
	}

    /// <summary>
    /// Opens on the menu panel, draws the coins and best score, and syncs the sound toggle with the
    /// audio manager's mute state.
    /// </summary>
    void Start()
    {        
		CloseAllPanel();
        menuPanel.SetActive(true);                     

		SetCoins(UserData.Instance.coins);
		bestText.text =string.Format("最高得分: {0}", UserData.Instance.bestScore);

        // Setting isOn fires onValueChanged when the value actually changes, which runs
        // ToggleSound_OnChanged and so replays the music and the click sound.
        toggleSound.isOn = !AudioManager.Instance.SoundMute;

        // A flag left in UserData by another scene asks for the store to open on arrival; it is
        // cleared so the store does not open again on the next visit.
        if (UserData.Instance.isOpenStroe)
        {
            ButtonStore_Click();
            UserData.Instance.isOpenStroe = false;
        }
        StartCoroutine(LoadWWWPicture());
    }

    /// <summary>
    /// Loads an image from StreamingAssets into the info panel's RawImage. On a load error the
    /// image is simply left unchanged.
    /// </summary>
    IEnumerator LoadWWWPicture()
    {
		string streamingPath = Application.streamingAssetsPath;
        WWW www = new WWW(streamingPath + "/guanyutankuang.png");
        yield return www;

        if(string.IsNullOrEmpty (www.error))
        {
            RawImage img = transform.Find("InfoPanel/RawImage").GetComponent<RawImage>();
            img.texture = www.texture;
        }
    }
    /// <summary>
    /// Polls each frame for Utility.isTimeUpdatePosted; when it is set, the flag is cleared and any
    /// pending TimeUpdateCall runs once and is then dropped.
    /// </summary>
    void Update()
    {
        if (Utility.isTimeUpdatePosted)
        {
            Utility.isTimeUpdatePosted = false;
            if(TimeUpdateCall!=null)
            {
                TimeUpdateCall();
                TimeUpdateCall = null;
            }
        }
    }

    /// <summary>
    /// Looks up every control by its hierarchy path and attaches its handlers. A renamed or moved
    /// child makes Find return null and throws here. The item templates inside each scroll content
    /// are hidden so only their clones show.
    /// </summary>
    void FindCtrl()
    {
        Transform tm = transform;
		
		//menu panel
		this.menuPanel = tm.Find("MenuPanel").gameObject;
		this.modeBtn = tm.Find("MenuPanel/ButtonMode").GetComponent<Button>();
		this.modeBtn.onClick.AddListener(ButtonMode_Click);

        this.shareBtn = tm.Find("MenuPanel/ButtonShare").GetComponent<Button>();
        this.shareBtn.onClick.AddListener(ButtonShare_Click);

        this.rankBtn = tm.Find("MenuPanel/ButtonRank").GetComponent<Button>();
        this.rankBtn.onClick.AddListener(ButtonRank_Click);

        tm.Find("MenuPanel/ButtonStore").GetComponent<Button>().onClick.AddListener(ButtonStore_Click);
        this.bestText = tm.Find("MenuPanel/TextBest").GetComponent<Text>();

        this.toggleSound = tm.Find("MenuPanel/ToggleSound").GetComponent<Toggle>();
        // The lambda only forwards the new toggle state to ToggleSound_OnChanged.
        this.toggleSound.onValueChanged.AddListener((b) => { ToggleSound_OnChanged(b); });

        tm.Find("MenuPanel/ButtonInfo").GetComponent<Button>().onClick.AddListener(ButtonInfo_Click);
        tm.Find("MenuPanel/ButtonQuite").GetComponent<Button>().onClick.AddListener(ButtonQuite_Click);
        tm.Find("MenuPanel/ButtonMore").GetComponent<Button>().onClick.AddListener(ButtonMore_Click);

        // The info panel starts hidden; ButtonInfo_Click and ButtonInfoClose_Click only toggle it.
        this.transform.Find("InfoPanel").gameObject.SetActive(false);
        tm.Find("InfoPanel/Close").GetComponent<Button>().onClick.AddListener(ButtonInfoClose_Click);

		//rank panel
		this.rankPanel = tm.Find("RankPanel").gameObject;
        tm.Find("RankPanel/Close").GetComponent<Button>().onClick.AddListener(this.ButtonMenu_Click);

        this.returnBtn = tm.Find("RankPanel/ButtonMenu").GetComponent<Button>();
        this.rankContentTFM = tm.Find("RankPanel/Scroll View/Viewport/Content") as RectTransform;
		// The rank row template lives inside the content, so reused rows are counted from child
		// index 1 in LoadRankCo and LoadMyRankCo.
		this.prefabRankItem = tm.Find("RankPanel/Scroll View/Viewport/Content/ImageContent").gameObject;
        this.myRankBtn = tm.Find("RankPanel/MyRank/Bg").GetComponent<Button>();
        // Tapping the player's own rank row shows the myRankList entries in the shared list and
        // plays the click sound.
        this.myRankBtn.onClick.AddListener(() => {
            StartCoroutine( LoadMyRankCo());
            AudioManager.Instance.PlaySound(this.clickClip);
        });
        this.myRankId = tm.Find("RankPanel/MyRank/TextUID").GetComponent<Text>();
        this.myRankCount = tm.Find("RankPanel/MyRank/Rank").GetComponent<Text>();
        this.myRankScore = tm.Find("RankPanel/MyRank/TextScore").GetComponent<Text>();

        this.prefabRankItem.SetActive(false);

        //store panel
        this.storePanel = tm.Find("StorePanel").gameObject;
        tm.Find("StorePanel/ButtonMenu").GetComponent<Button>().onClick.AddListener(this.ButtonMenu_Click);

        this.storeContentTFM = tm.Find("StorePanel/Scroll View/Viewport/Content") as RectTransform;
		this.prefabStoreItem = tm.Find("StorePanel/Scroll View/Viewport/Content/StoreItem").gameObject;
        this.prefabStoreItem.SetActive(false);

        //mode panel
        this.modePanel = tm.Find("ModePanel").gameObject;
        this.endlessLockObject = tm.Find("ModePanel/ButtonEndless/ImageLock").gameObject;

        // Each panel that shows coins contributes its CoinsContainer here, so one SetCoins call
        // updates every copy.
        CoinsContainer cc = tm.Find("ModePanel/ImageCoins").GetComponent<CoinsContainer>();
        coinList.Add(cc);

		tm.Find("ModePanel/ButtonMenu").GetComponent<Button>().onClick.AddListener(this.ButtonMenu_Click);
		tm.Find("ModePanel/ButtonEndless").GetComponent<Button>().onClick.AddListener(this.ButtonEndless_Click);
		tm.Find("ModePanel/ButtonLevel").GetComponent<Button>().onClick.AddListener(this.ButtonLevel_Click);

        //level panel
        this.levelPanel = tm.Find("LevelPanel").gameObject;
		tm.Find("LevelPanel/ButtonBack").GetComponent<Button>().onClick.AddListener(this.ButtonBackToMode_Click);
        tm.Find("LevelPanel/ButtonHero").GetComponent<Button>().onClick.AddListener(this.ButtonHero_Click);

        cc = tm.Find("LevelPanel/ImageCoins").GetComponent<CoinsContainer>();
        coinList.Add(cc);     

		this.levelContentTFM = tm.Find("LevelPanel/Scroll View/Viewport/Content") as RectTransform;
		this.prefabLevelBoard = this.levelContentTFM.Find("LevelBoard").gameObject;
		this.prefabLevelBoard.SetActive(false);

        //hero panel
        this.heroPanel = tm.Find("HeroPanel").gameObject;
        tm.Find("HeroPanel/ButtonArrow").GetComponent<Button>().onClick.AddListener(this.ButtonArrow_Click);
        // The hero panel's Back button goes to the level list in level mode and to the mode panel
        // otherwise; the mode panel route goes through ButtonMode_Click and so through
        // PostStartService.
        tm.Find("HeroPanel/ButtonBack").GetComponent<Button>().onClick.AddListener(
            () => 
            {
                // level mode back to ButtonLevel_Click 
                // endless mode back to ButtonMode_Click
                if (UserData.Instance.mode == BattleMode.LEVEL)
                    this.ButtonLevel_Click();
                else
                    this.ButtonMode_Click();
            });

        cc = tm.Find("HeroPanel/ImageCoins").GetComponent<CoinsContainer>();
        coinList.Add(cc);

        this.heroContentTFM = tm.Find("HeroPanel/Scroll View/Viewport/Content") as RectTransform;
        this.prefabHeroItem = this.heroContentTFM.Find("HeroItem").gameObject;
        this.prefabHeroItem.SetActive(false);

        //arrow panel
        this.arrowPanel = tm.Find("ArrowPanel").gameObject;
        tm.Find("ArrowPanel/ButtonStart").GetComponent<Button>().onClick.AddListener(this.ButtonStart_Click);
        tm.Find("ArrowPanel/ButtonBack").GetComponent<Button>().onClick.AddListener(this.ButtonHero_Click);

        cc = tm.Find("ArrowPanel/ImageCoins").GetComponent<CoinsContainer>();
        coinList.Add(cc);

        this.arrowContentTFM = tm.Find("ArrowPanel/Scroll View/Viewport/Content") as RectTransform;
        this.prefabArrowItem = this.arrowContentTFM.Find("ArrowItem").gameObject;
        this.prefabArrowItem.SetActive(false);

        //message panel
        this.messagePanel = tm.Find("MessagePanel").gameObject;
        messageText = tm.Find("MessagePanel/TextMessage").GetComponent<Text>();

        // Every button anywhere under the message panel acts as its OK button and runs the stored
        // UIStartCallBack.
        Button[] btns = this.messagePanel.GetComponentsInChildren<Button>();
        for (int i = 0; i < btns.Length; i++)
        {
            btns[i].onClick.AddListener(this.ButtonMsgOK_Click);
        }

        //confirm panel
        this.confirmPanel = tm.Find("ConfirmPanel").gameObject;
        // The confirm panel's Back button closes both the confirm and message panels without
        // buying anything.
        tm.Find("ConfirmPanel/Back").GetComponent<Button>().onClick.AddListener(ButtonBack_Click);

        // The confirm button has no listener here; ReadyForPostHero and ReadyForPostArrow replace
        // its listener each time with the item being bought.
        this.confirmBtn = tm.Find("ConfirmPanel/Confirm").GetComponent<Button>();

		m_NickNamePanel = tm.Find ("NickNamePanel").gameObject;
		m_nickName = tm.Find ("MenuPanel/nickname/Text").GetComponent<Text>();
		tm.Find ("NickNamePanel/Close").GetComponent<Button> ().onClick.AddListener (CloseNickName);
		tm.Find ("NickNamePanel/Change").GetComponent<Button> ().onClick.AddListener (ChangeN);
		m_nickNameIF = tm.Find ("NickNamePanel/InputField").GetComponent<InputField> ();
		// Shows the nickname that LoginData holds at load time.
		ShowNickName ();

        // Hides the lock icon on the endless button once the unlock rule is met;
        // ButtonBackToMode_Click reapplies the same rule each time the mode panel opens.
        if(UserData.Instance.maxLevel>endlessLimit)
        {
            endlessLockObject.SetActive(false);
        }
		//播放开始音乐
		AudioManager.Instance.PlayMusic(this.backMusic);
	}

    /// <summary>
    /// Hides the message panel, then runs the callback stored by the last ShowMessage call, if
    /// there was one.
    /// </summary>
    void ButtonMsgOK_Click()
    {
        messagePanel.SetActive(false);
        AudioManager.Instance.PlaySound(clickClip);
        if (this.UIStartCallBack!=null)
        {
            UIStartCallBack();
        }
    }

	void ButtonBack_Click()
	{
		AudioManager.Instance.PlaySound(clickClip);
        confirmPanel.SetActive(false);
        messagePanel.SetActive(false);
	} 

	/// <summary>
	/// Returns to the menu and clears isPostFailed, so the next visit to the hero or arrow list
	/// keeps the saved selections.
	/// </summary>
	void ButtonMenu_Click()
	{
        //menu panel
        CloseAllPanel();
        menuPanel.SetActive(true);

        isPostFailed = false;

        AudioManager.Instance.PlaySound(clickClip);
    }

    /// <summary>
    /// The mode button is disabled until PostStartService re-enables it and opens the mode panel;
    /// this stops repeated taps from starting several runs.
    /// </summary>
    void ButtonMode_Click()
    {
		this.modeBtn.interactable = false;
        AudioManager.Instance.PlaySound(clickClip);
        StartCoroutine(PostStartService());
	}

	void ButtonBackToMode_Click()
	{	
		//mode panel
		CloseAllPanel ();
		modePanel.SetActive (true);

        //endless lock
        this.endlessLockObject.SetActive(UserData.Instance.maxLevel <= endlessLimit);

        AudioManager.Instance.PlaySound(clickClip);
    }

    void ButtonArrow_Click()
    {
        CloseAllPanel();
        arrowPanel.SetActive(true);

        AudioManager.Instance.PlaySound(clickClip);

        StartCoroutine(LoadArrowCo());
    }

    /// <summary>
    /// Saves user data, kills all DOTween tweens and stops this object's coroutines before
    /// replacing the scene, so nothing still running touches objects that are about to be
    /// destroyed.
    /// </summary>
    void ButtonStart_Click()
    {
        UserData.Instance.SaveData();
        DOTween.KillAll();
        StopAllCoroutines();
        AudioManager.Instance.PlaySound(clickClip);

        SceneManager.LoadScene("Battle", LoadSceneMode.Single);
    }

    void ButtonLevel_Click()
	{
        CloseAllPanel();
        levelPanel.SetActive(true);
        // Choosing the level list sets level mode, which is what the hero panel's Back button
        // checks to decide where to return.
        UserData.Instance.mode = BattleMode.LEVEL;

        AudioManager.Instance.PlaySound(clickClip);

        StartCoroutine(LoadLevelCo());
	}

    void ButtonHero_Click()
    {
		CloseAllPanel();
        heroPanel.SetActive(true);
        AudioManager.Instance.PlaySound(clickClip);

        StartCoroutine(LoadHeroCo());
    }

	/// <summary>
	/// Endless mode is entered only when maxLevel is above endlessLimit; otherwise only a message
	/// is shown and the panels stay as they are.
	/// </summary>
	void ButtonEndless_Click()
	{
        if (UserData.Instance.maxLevel > endlessLimit)
        {
            CloseAllPanel();
            heroPanel.SetActive(true);
            UserData.Instance.mode = BattleMode.ENDLESS;

            AudioManager.Instance.PlaySound(clickClip);

            StartCoroutine(LoadHeroCo());
        }
        else
        {
            ShowMessage("打通第十个关卡就可以解锁无尽模式啦。");
        }
    }

	void ButtonInfo_Click()
	{
        transform.Find("InfoPanel").gameObject.SetActive(true);
	}

	void ButtonInfoClose_Click()
	{
        transform.Find("InfoPanel").gameObject.SetActive(false);
	}

	void ButtonQuite_Click()
	{
        SDK.QuiteGame();
	}

    void ButtonMore_Click()
    {
        SDK.MoreGame();
    }

	/// <summary>
	/// Starts a share through the platform plugin with the current user id. Only a successful
	/// result leads on to the coin check and claim in ReadyForShareCoin with share type 23; any
	/// other result shows a failure message.
	/// </summary>
	void ButtonShare_Click()
	{
        PlatformPlugins.Instance().Plugins.SDKShare("魔性小游戏再度来袭，欢迎来战！", "和我一起来玩游戏吧!", LoginData.GetInstance().userID, PlatformType.Wanpu, 2, (PayResult p) => {
                if (p == PayResult.Success)
                {
                    StartCoroutine(ReadyForShareCoin(23));
                }
                else
                {
                    ShowMessage("<color=red>分享失败</color>");
                }
        }); 

    }

    /// <summary>
    /// Asks the server whether today's share may still earn coins and stores the answer in
    /// ShareTimes from the "isexist" field. A reply with exactly two entries is taken as an error,
    /// and its second entry is shown as the error text.
    /// </summary>
    IEnumerator PostShareTimesService(int shareType)
    {
        // The timeout handler is set before the request, and isPost and timer are cleared once the
        // reply arrives, whether it succeeded or not.
        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = (()=> {
            ShowMessage("<color=red>请求失败，服务器无响应。</color>。");
        });

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("sharetype", shareType);
        WWW www = new WWW(ShareTimesURL, form);
        yield return www;
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求失败,请检查你的网络。</color>");
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                if (jd.Count == 2)
                {
                    ShowMessage("<color=red>服务器连接异常，请求失败</color>。"+(string)jd[1]);
                    yield break;
                }

                ShareTimes = (int)jd["isexist"];
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }
    }
    /// <summary>
    /// Claims the share reward: the "coincount" value from the reply is added to the local coin
    /// total, the displays are redrawn, and the amount is shown. A two-entry reply is handled as an
    /// error, as in PostShareTimesService.
    /// </summary>
    IEnumerator PostShareService(int shareType)
    {
        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = (()=> {
            ShowMessage("<color=red>请求分享失败，服务器无响应。</color>。");
        });

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("sharetype", shareType);
        WWW www = new WWW(ShareURL, form);
        yield return www;
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求分享失败,请检查你的网络。</color>");
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                if (jd.Count == 2)
                {
                    ShowMessage("<color=red>服务器连接异常，请求分享失败</color>。"+(string)jd[1]);
                    yield break;
                }

                UserData.Instance.coins += (int)jd["coincount"];
                SetCoins(UserData.Instance.coins);
                ShowMessage(string.Format("<color=#FF8C00>分享成功,获得{0}金币</color>", (int)jd["coincount"]));     
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }
    }
    /// <summary>
    /// Runs the share reward in order: refresh the token if the time stamp is no longer valid, ask
    /// for today's share count, then claim coins only when the count is 0. If the token refresh
    /// leaves the time invalid, it stops there, after the error handler given to Utility has shown
    /// its message.
    /// </summary>
    IEnumerator ReadyForShareCoin(int shareType)
    {
        Utility.CheckTimeStamp();

        ShowMessage("<color=#FF8C00>请稍候......</color>");
        if (!Utility.isTimeValid)
        {
            Utility.DealWWWError = (() => {
                ShowMessage("<color=red>刷新令牌失败</color>");
            });

            yield return StartCoroutine(Utility.PostLoginService());
        }

        if (Utility.isTimeValid)
        {
            yield return StartCoroutine(PostShareTimesService(shareType));
        }
        else
        {
            yield break;
        }

        // Only 0 leads to a claim; 1 reports the daily limit. Any other value, such as -1 after a
        // failed query, ends silently, with the earlier error message still showing.
        if (ShareTimes == 0)
        {
            ShareTimes = -1;
            yield return StartCoroutine(PostShareService(shareType));
        }
        else
        {
            if (ShareTimes == 1)
            {
                ShowMessage("<color=red>已达今日分享上限，无法继续获得金币</color>");
                ShareTimes = -1;
            }
            yield break;
        }
    }
    
    /// <summary>
    /// Disables the rank button until ReadyForRank has built the lists, so repeated taps cannot
    /// start overlapping builds.
    /// </summary>
    void ButtonRank_Click()
    {
        CloseAllPanel();
        AudioManager.Instance.PlaySound(clickClip);
        this.rankBtn.interactable = false;
        StartCoroutine(ReadyForRank());
    }

    /// <summary>
    /// Builds the leaderboard from the local RankTable rows and inserts the player's best score
    /// into it, then shows the rank panel.
    /// </summary>
    IEnumerator ReadyForRank()
    {
        yield return new WaitForSeconds(0);

        Utility.CheckTimeStamp();

        // Fresh lists are assigned on each visit, so entries from an earlier visit never pile up.
        UserData.Instance.rankList=new List<RankData>();
        UserData.Instance.myRankList=new List<RankData>();

        var rows= TableManager.Instance.RankTable.GetRows();
        for (int i = 0; i < rows.Length; i++)
        {
            
            int score= rows[i].Score;
            int mine=UserData.Instance.bestScore;
            // The player is inserted once, before the first row with a strictly lower score.
            // Example: table scores 500, 300, 100 and a best of 350 give 500 as rank 1, the player
            // as rank 2, 300 as rank 3 and 100 as rank 4. A tie places the player after the equal
            // row. If every row scores higher, the player is not added and myRankList stays empty.
            if (mine > score && UserData.Instance.myRankList.Count == 0)
            {
                RankData data=new RankData();
                data.SetValue(i, i + 1, UserData.Instance.bestScore, "我");
                UserData.Instance.rankList.Add(data);
                UserData.Instance.myRankList.Add(data);
            }
            RankData data2=new RankData();
            // The rank is the list length plus one, so rows after the inserted player move down
            // one place.
            data2.SetValue(i,UserData.Instance.rankList.Count + 1, rows[i].Score, rows[i].Name);
            UserData.Instance.rankList.Add(data2);
        }

        CloseAllPanel();
        this.rankBtn.interactable = true;
        rankPanel.SetActive(true);

        StartCoroutine(LoadRankCo());
    }

    /// <summary>
    /// Fetches the first page of 20 leaderboard entries (type 1) into rankList, ranking them 1, 2,
    /// 3… in reply order. A reply that is not a JSON array is treated as an error, and its second
    /// entry is shown as the message.
    /// </summary>
    IEnumerator PostRankService()
    {
        UserData.Instance.rankList.Clear();

        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = (()=> 
        {
            ShowMessage("<color=red>请求排行榜失败，服务器无响应。</color>。");
            menuPanel.SetActive(true);
            this.rankBtn.interactable = true;
        });

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("type", 1);
        form.AddField("pagesize", 20);
        form.AddField("pagecount", 1);
        WWW www = new WWW(this.RankURL, form);
        yield return www;
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求排行榜失败,请检查你的网络。</color>");
            menuPanel.SetActive(true);
            this.rankBtn.interactable = true;
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                if (!jd.IsArray)
                {
                    ShowMessage("<color=red>服务器连接异常，请求排行榜失败</color>。"+(string)jd[1]);
                    menuPanel.SetActive(true);
                    this.rankBtn.interactable = true;
                    yield break;
                }

                for (int i = 0; i < jd.Count; i++)
                {
                    RankData rankdata = new RankData();
                    JsonData temp = jd[i];
                    // Entries without a "nickname" key are stored with a null name.
                    if (temp.Keys.Contains("nickname"))
                    {
                        rankdata.SetValue((int)temp["userid"],
                                          i + 1,
                                          (int)temp["score"], (string)temp["nickname"]);
                    }
                    else
                    {
                        rankdata.SetValue((int)temp["userid"],
                           i + 1,
                           (int)temp["score"], null);
                    }
                    UserData.Instance.rankList.Add(rankdata);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message+"=="+1);
            }
        }
    }

    /// <summary>
    /// Fetches the player's own rank (type 2) into myRankList. The "pm" field is read as a double
    /// and cast to int for the rank; the rest is parsed as in PostRankService.
    /// </summary>
    IEnumerator PostMyRankService()
    {
        UserData.Instance.myRankList.Clear();

        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = (() => 
        {
            ShowMessage("<color=red>请求我的排名失败，服务器无响应。</color>。");
            menuPanel.SetActive(true);
            this.rankBtn.interactable = true;
        });

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("type", 2);
        WWW www = new WWW(this.RankURL, form);
        yield return www;
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求我的排名失败,请检查你的网络。</color>");
            menuPanel.SetActive(true);
            this.rankBtn.interactable = true;
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                if (!jd.IsArray)
                {       
                    ShowMessage("<color=red>请求我的排名失败</color>。"+(string)jd[1]);
                    menuPanel.SetActive(true);
                    this.rankBtn.interactable = true;
                    yield break;
                }

                for (int i = 0; i < jd.Count; i++)
                {
                    RankData rankdata = new RankData();
                    JsonData temp = jd[i];
                    if (temp.Keys.Contains("nickname"))
                    {
                        rankdata.SetValue((int)temp["userid"],
                                          (int)(double)temp["pm"],
                                          (int)temp["score"], (string)temp["nickname"]);
                    }
                    else
                    {
                        rankdata.SetValue((int)temp["userid"],
                           (int)(double)temp["pm"],
                           (int)temp["score"], null);
                    }
                    UserData.Instance.myRankList.Add(rankdata);
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message + "==" + 2);
            }
        }
    }

    /// <summary>
    /// Shows rankList in the scroll content one row per frame, reusing rows that already exist
    /// after the template and cloning the template for the rest. The Return button is set to go to
    /// the menu. It then fills the "my rank" bar and tweens the content to y = 1 over one second.
    /// </summary>
    IEnumerator LoadRankCo()
    {
        this.myRankBtn.interactable = true;
        this.returnBtn.onClick.RemoveAllListeners();
        this.returnBtn.onClick.AddListener(this.ButtonMenu_Click);
        List<RankData> ranks =UserData.Instance.rankList;
        int child = this.rankContentTFM.childCount - 1;
        for (int i = 0; i < ranks.Count; i++)
        {
            RankData data = ranks[i];
            GameObject obj;
            if (i < child)
                obj = this.rankContentTFM.GetChild(i + 1).gameObject;
            else
                obj = Instantiate(this.prefabRankItem, this.rankContentTFM);
            obj.SetActive(true);

            UIRankItem item = obj.GetComponent<UIRankItem>();
            item.Data = data;
            item.Refresh();

            yield return 0;
        }

        ranks = UserData.Instance.myRankList;

        if (ranks.Count > 0)
        {
            this.myRankId.text = ranks[0].nickname;
            this.myRankScore.text = ranks[0].score.ToString();
            this.myRankCount.text = ranks[0].rank + "";
        }
        else
        {
            // With no entry of the player's own, the bar shows the player's label, the local best
            // score and "30+" as the rank.
            this.myRankId.text = "我";
            this.myRankScore.text = UserData.Instance.bestScore + "";
            this.myRankCount.text = "30+";
        }

        this.rankContentTFM.DOAnchorPosY(1, 1);
    }

    /// <summary>
    /// Shows myRankList in the same scroll content and points the Return button back to the full
    /// list. Rows left over from the longer list are hidden only once the scroll tween completes.
    /// </summary>
    IEnumerator LoadMyRankCo()
    {
        this.myRankBtn.interactable = false;
        this.returnBtn.onClick.RemoveAllListeners();
        this.returnBtn.onClick.AddListener(()=>
        {
            StartCoroutine(LoadRankCo());
            AudioManager.Instance.PlaySound(this.clickClip);
        });

        List<RankData> ranks = UserData.Instance.myRankList;

        int child = this.rankContentTFM.childCount - 1;
        int i = 0;
        for (i= 0; i < ranks.Count; i++)
        {
            RankData data = ranks[i];
            GameObject obj;
            if (i < child)
                obj = this.rankContentTFM.GetChild(i + 1).gameObject;
            else
                obj = Instantiate(this.prefabRankItem, this.rankContentTFM);
            obj.SetActive(true);

            UIRankItem item = obj.GetComponent<UIRankItem>();
            item.Data = data;
            item.Refresh();

            yield return 0;
        }
        this.rankContentTFM.DOAnchorPosY(1, 1).OnComplete(()=>
        {
            // i is captured by the lambda and holds the number of rows just filled, so children
            // from index i + 1 onward are the leftovers to hide.
            while(i + 1 < this.rankContentTFM.childCount)
            {
                this.rankContentTFM.GetChild(i + 1).gameObject.SetActive(false);
                i++;
            }
        });
    }

    /// <summary>
    /// Opens the store, notifies the SDK through jinruShop, and starts LoadStoreCo, which builds
    /// the item list only on its first run.
    /// </summary>
    void ButtonStore_Click()
    {
        CloseAllPanel();
        storePanel.SetActive(true);
        AudioManager.Instance.PlaySound(clickClip);

        SDK.jinruShop();

        StartCoroutine(LoadStoreCo());
	}

    void ToggleSound_OnChanged(bool b)
    {
        // A single toggle drives both sound and music mute, and the toggle's on state means not
        // muted.
        AudioManager.Instance.SetSoundMute(!b);

		AudioManager.Instance.SetMusicMute(!b);

		// 播放音乐
		AudioManager.Instance.PlayMusic(this.backMusic);
        AudioManager.Instance.PlaySound(clickClip);
    }
    /// <summary>
    /// Draws the coin total with digit sprites on every container: golds[4] always holds the
    /// highest digit, golds[0] the ones digit for a five-digit total, and unused low-index slots
    /// are hidden. Example: 1234 hides golds[0] and sets golds[1..4] to 4, 3, 2, 1.
    /// </summary>
    void SetCoins(int val)
    {
        // First re-enables the slots of each container, because a previous call with a shorter
        // number may have hidden some.
        for(int j=0;j<coinList.Count;j++)
        {
            for (int i = 0; i < coinList[j].coinLength; i++)
            {
                coinList[j].golds[i].gameObject.SetActive(true);
            }
        }
        

        // Totals of 99999 or more show as five 9s.
        if (val > 99998)
        {
            for (int i = 0; i < coinList.Count; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    coinList[i].golds[j].sprite = Resources.Load<Sprite>(coinPath + "9");
                }
            }
        }
        else if (val > 9999)
        {
            for (int i = 0; i < coinList.Count; i++)
            {
                coinList[i].golds[0].sprite = Resources.Load<Sprite>(coinPath + (val % 10));
                coinList[i].golds[1].sprite = Resources.Load<Sprite>(coinPath + (val / 10 % 10));
                coinList[i].golds[2].sprite = Resources.Load<Sprite>(coinPath + (val / 100 % 10));
                coinList[i].golds[3].sprite = Resources.Load<Sprite>(coinPath + (val / 1000 % 10));
                coinList[i].golds[4].sprite = Resources.Load<Sprite>(coinPath + (val / 10000));
            }
        }
        else if (val > 999)
        {
            for (int i = 0; i < coinList.Count; i++)
            {
                coinList[i].golds[0].gameObject.SetActive(false);
                coinList[i].golds[1].sprite = Resources.Load<Sprite>(coinPath + (val % 10));
                coinList[i].golds[2].sprite = Resources.Load<Sprite>(coinPath + (val / 10 % 10));
                coinList[i].golds[3].sprite = Resources.Load<Sprite>(coinPath + (val / 100 % 10));
                coinList[i].golds[4].sprite = Resources.Load<Sprite>(coinPath + (val / 1000));
            }
        }
        else if (val > 99)
        {
            for (int i = 0; i < coinList.Count; i++)
            {
                coinList[i].golds[0].gameObject.SetActive(false);
                coinList[i].golds[1].gameObject.SetActive(false);
                coinList[i].golds[2].sprite = Resources.Load<Sprite>(coinPath + (val % 10));
                coinList[i].golds[3].sprite = Resources.Load<Sprite>(coinPath + (val / 10 % 10));
                coinList[i].golds[4].sprite = Resources.Load<Sprite>(coinPath + (val / 100));
            }
        }
        else if (val > 9)
        {
            for (int i = 0; i < coinList.Count; i++)
            {
                coinList[i].golds[0].gameObject.SetActive(false);
                coinList[i].golds[1].gameObject.SetActive(false);
                coinList[i].golds[2].gameObject.SetActive(false);
                coinList[i].golds[3].sprite = Resources.Load<Sprite>(coinPath + (val % 10));
                coinList[i].golds[4].sprite = Resources.Load<Sprite>(coinPath + (val / 10));
            }
        }
        else
        {
            // Negative totals are shown as 0.
            if (val < 0)
            {
                val = 0;
            }
            for (int i = 0; i < coinList.Count; i++)
            {
                coinList[i].golds[0].gameObject.SetActive(false);
                coinList[i].golds[1].gameObject.SetActive(false);
                coinList[i].golds[2].gameObject.SetActive(false);
                coinList[i].golds[3].gameObject.SetActive(false);
                coinList[i].golds[4].sprite = Resources.Load<Sprite>(coinPath + val);
            }
        }   
    }

    /// <summary>
    /// Hides every panel this script switches between; callers then show the one they want. The
    /// info panel is not touched here.
    /// </summary>
    void CloseAllPanel()
	{
		//menu panel
		this.menuPanel.SetActive(false);

        //rank panel
        this.rankPanel.SetActive(false);

        //store panel
        this.storePanel.SetActive(false);

        // mode panel
        this.modePanel.SetActive(false);

        // level panel
        this.levelPanel.SetActive(false);

        //hero panel
        this.heroPanel.SetActive(false);

        //arrow panel
        this.arrowPanel.SetActive(false);

        //message panel
        this.messagePanel.SetActive(false);

        //confirm panel
        this.confirmPanel.SetActive(false);

		m_NickNamePanel.SetActive (false);
	}

    /// <summary>
    /// Shows msg in the shared message panel and stores callback to run on OK, replacing any
    /// earlier callback; msg may hold rich-text color tags.
    /// </summary>
    void ShowMessage(string msg,UnityAction callback=null)
    {
        this.messagePanel.SetActive(true);
        this.messageText.text = msg;
        this.UIStartCallBack = callback;
    }

    /// <summary>
    /// Set on the first run so the store list is built only once per scene; later visits keep the
    /// items already created.
    /// </summary>
    bool bLoadStore = false;
    IEnumerator LoadStoreCo()
    {
        if (bLoadStore) yield break;
        bLoadStore = true;
        var rows = TableManager.Instance.StoreTable.GetRows();

        for (int i = 0; i < rows.Length; ++i)
        {
            var row = rows[i];
            // When SDK.yifenqian is false, the row whose Id equals the row count is skipped; with
            // five rows, the row with Id 5 is left out.
            if (!SDK.yifenqian && row.Id == rows.Length)
            {
                continue;
            }
            GameObject obj = Instantiate(this.prefabStoreItem, this.storeContentTFM);
            obj.SetActive(true);
            // Items are named "item" plus their table Id, which is how BuySuccess finds "item5".
            obj.name = "item" + (row.Id);
            UIStoreItem item = obj.GetComponent<UIStoreItem>();
            item.Data = row;
            item.Refresh();

            item.onClick = this.StoreItem_Click;

            yield return 0;
        }
    }

    /// <summary>
    /// Called from outside this script; it redraws the coins and, when SDK.yifenqian is false,
    /// destroys the "item5" store entry if it exists.
    /// </summary>
    public void BuySuccess()
    {
        SetCoins(UserData.Instance.coins);

        if (!SDK.yifenqian)
        {
            Transform tran = storeContentTFM.Find("item5");
            if (tran != null)
            {
                Destroy(tran.gameObject);
            }
        }
    }
    /// <summary>
    /// Passes the row Id and this GameObject to SDK.Pay.
    /// </summary>
    void StoreItem_Click(UIStoreItem item)
    {
        Debug.Log("StoreItem_Click " + item.Data.Name);
        AudioManager.Instance.PlaySound(clickClip);

        SDK.Pay(item.Data.Id,gameObject);
    }

    /// <summary>
    /// Asks the server for an order id ("transid") for the store item, then starts the payment flow
    /// chosen by GloablConfig.Instance.gChannelID. The item's buy button is re-enabled on every
    /// outcome.
    /// </summary>
    IEnumerator PostStoreService(UIStoreItem item)
    {
        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = (() =>
        {
            ShowMessage("<color=red>购买失败，服务器无响应。</color>。");
            item.buy.interactable = true;

        });

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("productno", item.productNO);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("channelID", (int)GloablConfig.Instance.gChannelID + "");
        WWW www = new WWW(this.StoreURL, form);
        yield return www;
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求失败,请检查你的网络。</color>");
            item.buy.interactable = true;
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                item.buy.interactable = true;
                Debug.Log("JalvaVan  transid:" + (string)jd["transid"]);
                // 这里调用各平台支付call
                if ((int)GloablConfig.Instance.gChannelID == 1001)
                {
                    PlatformPlugins.Instance().Plugins.SDKAiBeiPay((string)jd["transid"], (PayResult p, string info) =>
                    {
                        if (p == PayResult.Success)
                        {
                            ShowMessage("购买成功!!");
                        }
                        else
                        {
                            ShowMessage(info);
                        }
                    });
                }
                else if ((int)GloablConfig.Instance.gChannelID == 1010)
                {
                    string OrderNo = (string)jd["transid"];
                    // "{0:F}" formats the price with two decimals, so a price of 6 becomes "6.00".
                    string amount = string.Format("{0:F}", item.Data.Price);
                    string appName = "火柴人射手";
                    string cpOrderId = OrderNo;
                    string body = "item.Data.Name";
                    string notifyUrl = "";
                    // Channel 1010 sends one JSON object built from these keys to
                    // SDKUnityCore.pay, using the order id as both the order id and the pay code.
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add(SDKUnityProtocolKeys.CP_ORDER_ID, cpOrderId);
                    data.Add(SDKUnityProtocolKeys.APP_NAME, appName);
                    data.Add(SDKUnityProtocolKeys.PRODUCT_NAME, body);
                    data.Add(SDKUnityProtocolKeys.AMOUNT, amount);
                    data.Add(SDKUnityProtocolKeys.NOTIFY_URL, notifyUrl);
                    data.Add(SDKUnityProtocolKeys.PAY_CODE, cpOrderId);

                    string content = Json.Serialize(data);

                    SDKUnityCore.pay(content);

                }
                else 
                {
                    string OrderNo = (string)jd["transid"];
                    string amount = string.Format("{0:F}", item.Data.Price);
                    // Other channels receive an ordered string array: a channel-specific first
                    // value, then name, description and order id.
                    List<string> jsonList = new List<string>();
                    if ((int)GloablConfig.Instance.gChannelID == 1005)
                    {
                        jsonList.Add(item.Data.PayID);
                    }
                    else if ((int)GloablConfig.Instance.gChannelID == 1012)
                    {
                        jsonList.Add((int)item.Data.Price + "");
                    }
                    else if ((int)GloablConfig.Instance.gChannelID == 1007)
                    {
                        jsonList.Add(item.Data.Coins + "");
                    }
                    else if ((int)GloablConfig.Instance.gChannelID == 1003)
                    {
                        // The price is cast to int before multiplying by 100, so 6.5 gives "600",
                        // not "650".
                        jsonList.Add(((int)item.Data.Price * 100) + "");
                    }
                    else
                    {
                        jsonList.Add(amount);
                    }
                    jsonList.Add(item.Data.Name);
                    jsonList.Add(item.Data.Description);
                    jsonList.Add(OrderNo);
                    // Channel 1004 also gets a signature from the reply, but only when the reply
                    // has exactly two entries.
                    if ((int)GloablConfig.Instance.gChannelID == 1004 && jd.Count == 2)
                    {
                        jsonList.Add((string)jd["vivoSignature"]);
                    }
                    PlatformPlugins.Instance().Plugins.SDKPay((PayResult p, string info) =>
                    {
                        if (p == PayResult.Success)
                        {
                            ShowMessage("购买成功!!");
                            // After a successful payment, channel 1011 also reports the order to
                            // the server through PostPayToService.
                            if ((int)GloablConfig.Instance.gChannelID == 1007)
                            {
                            }
                            else if ((int)GloablConfig.Instance.gChannelID == 1011)
                            {
                                StartCoroutine(PostPayToService(OrderNo));
                            }
                        }
                        else
                        {
                            ShowMessage(info);
                        }
                    }, jsonList.ToArray());
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
                item.buy.interactable = true;
            }
        }
    }
    /// <summary>
    /// Handles a purchase result flag: "0" refreshes state through PostStartService, which redraws
    /// the coins. If the time stamp is stale, the token is refreshed first and the refresh is
    /// queued in TimeUpdateCall, so Update runs it once Utility signals completion. Any other flag
    /// shows a failure message.
    /// </summary>
    void OrderBack(string flag)
    {
        if (flag == "0")
        {
            Utility.CheckTimeStamp();
            ShowMessage("<color=#FF8C00>请稍候......</color>");
            if (!Utility.isTimeValid)
            {
                Utility.DealWWWError = (() => {
                    ShowMessage("<color=red>刷新令牌失败</color>");
                });

                StartCoroutine(Utility.PostLoginService());

                TimeUpdateCall = (() =>
                {
                    StartCoroutine(PostStartService());
                });
            }
            else
            {
                StartCoroutine(PostStartService());
            }
        }
        else
        {
            ShowMessage("<color=red>购买失败。</color>");
        }


    }
    /// <summary>
    /// Makes no request: after one frame it redraws the coins, resets heroId and arrowId to -1 when
    /// they are not in the owned items, re-enables the mode button and opens the mode panel.
    /// </summary>
    IEnumerator PostStartService()
    {
		yield return new WaitForSeconds (0);
        PostTimer.Instance.isPost = true;

		try
		{
            SetCoins(UserData.Instance.coins);

            if (!UserData.Instance.items.Contains(UserData.Instance.heroId))
                UserData.Instance.heroId = -1;
			if (!UserData.Instance.items.Contains(UserData.Instance.arrowId))
				UserData.Instance.arrowId = -1;
			this.modeBtn.interactable = true;
			this.ButtonBackToMode_Click();
		}
		catch (Exception ex)
		{
			ShowMessage(ex.Message);
		}
	}

    /// <summary>
    /// The level item drawn as selected; LevelItem_Click clears it before marking the new choice.
    /// </summary>
    UILevelItem selectedLev;
    bool bLoadLevel = false;
    /// <summary>
    /// Fills level boards from LevelTable on the first run only. Each cloned board supplies a fixed
    /// number of slots, and a new board is cloned when the current one is full. Example: boards
    /// with 6 slots and 14 rows give three boards, and the last one hides its 4 unused slots.
    /// </summary>
    IEnumerator LoadLevelCo()
	{
        if (bLoadLevel) yield break;
        bLoadLevel = true;

        var rows = TableManager.Instance.LevelTable.GetRows();
		int i = 0, j = 0;
        Transform boardTFM = null;
		while (i < rows.Length)
		{
            var row = rows[i];
            if (boardTFM == null || j >= boardTFM.childCount)
            {
                yield return 0;
                GameObject obj = Instantiate(this.prefabLevelBoard, this.levelContentTFM);
                obj.SetActive(true);
                boardTFM = obj.transform;
                j = 0;
            }
            Transform child = boardTFM.GetChild(j);
            UILevelItem item = child.GetComponent<UILevelItem>();
            // A level is locked when its Id is above maxLevel and selected when it matches the
            // saved levelId.
            item.IsLocked = (UserData.Instance.maxLevel < row.Id);
            item.IsSelected = (UserData.Instance.levelId == row.Id);
            item.Data = row;
            item.Refresh();
            item.onClick = this.LevelItem_Click;

            if (item.IsSelected)
                this.selectedLev = item;

            ++i;++j;
        }
        // hide other
        if (boardTFM != null)
        {
            while (j < boardTFM.childCount)
            {
                Transform child = boardTFM.GetChild(j);
                child.gameObject.SetActive(false);
                ++j;
            }
        }

        // Waits a frame and then one second before calling Init on the ScrollView under the level
        // panel, including inactive ones, so Init runs after the boards are laid out.
        yield return 0;
        yield return new WaitForSeconds(1);
        ScrollView sv = levelPanel.GetComponentInChildren<ScrollView>(true);
        sv.Init();
    }

    /// <summary>
    /// Locked levels only show a message. Otherwise it sets level mode and the level id, and moves
    /// the selection mark from the previous item to this one.
    /// </summary>
    void LevelItem_Click(UILevelItem item)
    {
        if(item.IsLocked)
        {
            ShowMessage("关卡锁住了。");
        }
        else
        {
            UserData.Instance.mode = BattleMode.LEVEL;
            UserData.Instance.levelId = item.Data.Id;

            if (this.selectedLev)
            {
                this.selectedLev.IsSelected = false;
                this.selectedLev.Refresh();
            }

            this.selectedLev = item;
            this.selectedLev.IsSelected = true;
            this.selectedLev.Refresh();
        }

        AudioManager.Instance.PlaySound(clickClip);
    }

    UIHeroItem selectedHero;
    bool bLoadHero = false;
    /// <summary>
    /// Builds the hero list once per scene from HeroTable and tweens the content so the selected
    /// hero is in view. When isPostFailed is set, the saved hero is cleared first, so no item is
    /// marked selected.
    /// </summary>
    IEnumerator LoadHeroCo()
    {
        if (bLoadHero) yield break;
        bLoadHero = true;

        if (isPostFailed)
            UserData.Instance.heroId = -1;

        int selected = 0;
        int rowCount = TableManager.Instance.HeroTable.RowCount;
        var rows = TableManager.Instance.HeroTable.GetRows();
		for (int i = 0; i < rows.Length; ++i)
        {
            var row= rows[i];
            GameObject obj = Instantiate(this.prefabHeroItem, this.heroContentTFM);
            obj.SetActive(true);

            UIHeroItem item = obj.GetComponent<UIHeroItem>();
            item.Data = row;
            item.IsSelected = (UserData.Instance.heroId == row.Id);
            item.Refresh();
            item.onClick = this.HeroItem_Click;

            if (item.IsSelected)
            {
                this.selectedHero = item;
                selected = i;
            }

            yield return 0;
        }

        yield return 0;
        // Offset for selected index s: the first step is half of scrollViewStep and each later
        // step is a full step, with half a step added back when s reaches the last row. With a
        // step of 626 and s = 3: -1565 for six rows, or -1252 for four rows. Index 0 gives 0.
        int x = 0;
        for (int i = 1; i <= selected; ++i)
        {
            if(i==1)
                x -= this.scrollViewStep/ 2;
            else
                x -= this.scrollViewStep;
            if (i == rowCount - 1)
                x += this.scrollViewStep/2;
        }

        Vector2 pos = new Vector2(x, 0);
        this.heroContentTFM.DOAnchorPos(pos, 1);
    }

    /// <summary>
    /// Tapping the hero that is already selected does nothing. Id -1 is selected at once without
    /// any ownership or coin check; any other id goes through ReadyForPostHero.
    /// </summary>
    void HeroItem_Click(UIHeroItem item)
    {
        AudioManager.Instance.PlaySound(clickClip);

        if (this.selectedHero == item)
            return;

        if(item.Data.Id==-1)
        {
            this.PostHeroDone(item);
        }
        else
        {
            StartCoroutine(ReadyForPostHero(item));
        }
    }

    /// <summary>
    /// Disables the hero's button while checking. It refreshes the token if needed and reloads
    /// state when isPostFailed is set. Owned heroes are then selected directly. Otherwise, if coins
    /// cover the price, the confirm panel opens with its button bound to this hero; if not, a
    /// message is shown.
    /// </summary>
    IEnumerator ReadyForPostHero(UIHeroItem item)
    {       
        item.heroBtn.interactable = false;        
        Utility.CheckTimeStamp();

        ShowMessage("<color=#FF8C00>请稍候......</color>");
        if (!Utility.isTimeValid)
        {
            Utility.DealWWWError = (() => {
                item.heroBtn.interactable = true;
                ShowMessage("<color=red>刷新令牌失败</color>");
            });

            yield return StartCoroutine(Utility.PostLoginService());
        }            
        
        if(isPostFailed)
        {
            if(Utility.isTimeValid)
            {
                yield return StartCoroutine(PostStartService());
            }
            else
            {
                item.heroBtn.interactable = true;
                yield break;
            }
        }

        if(!isPostFailed)
        {
            var items = UserData.Instance.items;

            if (items.Count > 0)
            {
                for (int j = 0; j < items.Count; j++)
                {
                    if (items[j] == item.Data.Id)
                    {
                        this.PostHeroDone(item);
                        yield break;
                    }
                }
            }

            if (UserData.Instance.coins < item.Data.Price)
            {
                ShowMessage("金币不足，您不能使用这个英雄。");
                item.heroBtn.interactable = true;
                yield break;
            }

            // Listeners are removed before adding one, so the confirm button only ever buys the
            // item that opened the panel most recently.
            this.confirmBtn.onClick.RemoveAllListeners();
            this.confirmBtn.onClick.AddListener(delegate ()
            {
                StartCoroutine(ReadyForHeroConfirm(item));
            });
            confirmPanel.SetActive(true);
            messagePanel.SetActive(false);

            item.heroBtn.interactable = true;
        }
        else
        {
            item.heroBtn.interactable = true;
            yield break;
        }
    }

    /// <summary>
    /// Disables the confirm button, waits on PostHeroService, then deducts the price, selects the
    /// hero and redraws the coins. If anything has re-enabled the button during the wait, it
    /// returns before charging.
    /// </summary>
    IEnumerator ReadyForHeroConfirm(UIHeroItem item)
    {
        AudioManager.Instance.PlaySound(clickClip);

        this.confirmBtn.interactable = false;
        Utility.CheckTimeStamp();
        yield return this.PostHeroService(item);
        if (this.confirmBtn.interactable)
            yield break;

        // update coin message
        UserData.Instance.coins -= item.Data.Price;
        this.PostHeroDone(item);
        SetCoins(UserData.Instance.coins);

        this.confirmBtn.interactable = true;
        yield return 0;
    }

    IEnumerator PostHeroService(UIHeroItem item)
    {
		yield return new WaitForSeconds (0);
        PostTimer.Instance.isPost = true;
    }

    /// <summary>
    /// Moves the selection mark to item, records it as owned without duplicates, sets it as the
    /// current hero, closes the message and confirm panels and saves UserData.
    /// </summary>
    void PostHeroDone(UIHeroItem item)
    {
        // update selected message
        // update local userdata
        if(this.selectedHero)
            this.selectedHero.IsSelected = false;        
        
        this.selectedHero = item;
        this.selectedHero.IsSelected = true;
        item.heroBtn.interactable = true;

        // 物品未重复购买
        if (!UserData.Instance.items.Contains(item.Data.Id)) UserData.Instance.items.Add(item.Data.Id);

        UserData.Instance.heroId = item.Data.Id;
        messagePanel.SetActive(false);
        confirmPanel.SetActive(false);
        // save to local
        UserData.Instance.SaveData();
    }

    /// <summary>
    /// The arrow item drawn as selected; same role as selectedHero.
    /// </summary>
    UIArrowItem selectedArrow;
    bool bLoadArrow = false;
    /// <summary>
    /// Same build-once and scroll-to-selection logic as LoadHeroCo, applied to ArrowTable and the
    /// arrow content.
    /// </summary>
    IEnumerator LoadArrowCo()
    {
         if (bLoadArrow) yield break;
        bLoadArrow = true;

        if (isPostFailed)
            UserData.Instance.arrowId = -1;

        int selected = 0;
        int rowCount = TableManager.Instance.ArrowTable.RowCount;
        var rows = TableManager.Instance.ArrowTable.GetRows();
        for (int i = 0; i < rows.Length; ++i)
        {
            var row= rows[i];
            GameObject obj = Instantiate(this.prefabArrowItem, this.arrowContentTFM);
            obj.SetActive(true);

            UIArrowItem item = obj.GetComponent<UIArrowItem>();
            item.Data = row;
            item.IsSelected = (UserData.Instance.arrowId == row.Id);
            item.Refresh();
            item.onClick = this.ArrowItem_Click;

            if (item.IsSelected)
            {
                this.selectedArrow = item;
                selected = i;
            }

            yield return 0;
        }

        yield return 0;
        int x = 0;
        for (int i = 1; i <= selected; ++i)
        {
            if (i == 1)
                x -= this.scrollViewStep / 2;
            else
                x -= this.scrollViewStep;
            if (i == rowCount - 1)
                x += this.scrollViewStep / 2;
        }

        Vector2 pos = new Vector2(x, 0);
        this.arrowContentTFM.DOAnchorPos(pos, 1);
    }

    /// <summary>
    /// Same rules as HeroItem_Click: reselecting does nothing, and Id -1 is selected without
    /// checks.
    /// </summary>
    void ArrowItem_Click(UIArrowItem item)
    {
        AudioManager.Instance.PlaySound(clickClip);

        if (this.selectedArrow == item)
            return;

        if (item.Data.Id == -1)
        {
            this.PostArrowDone(item);
        }
        else
        {
            StartCoroutine(ReadyForPostArrow(item));
        }
    }

    /// <summary>
    /// Arrow purchase check, like ReadyForPostHero but with no token refresh and no isPostFailed
    /// reload: owned arrows are selected, unaffordable ones show a message, and others open the
    /// confirm panel.
    /// </summary>
    IEnumerator ReadyForPostArrow(UIArrowItem item)
    {
        item.arrowBtn.interactable = false;        
        Utility.CheckTimeStamp();

        var items = UserData.Instance.items;

        if (items.Count > 0)
        {
            for (int j = 0; j < items.Count; j++)
            {
                if (items[j] == item.Data.Id)
                {
                    this.PostArrowDone(item);
                    yield break;
                }
            }
        }

        if (UserData.Instance.coins < item.Data.Price)
        {
            ShowMessage("金币不足，您不能使用这个箭矢。");
            item.arrowBtn.interactable = true;
            yield break;
        }

        this.confirmBtn.onClick.RemoveAllListeners();
        this.confirmBtn.onClick.AddListener(delegate ()
        {
            StartCoroutine(ReadyForArrowConfirm(item));
        });
        confirmPanel.SetActive(true);
        messagePanel.SetActive(false);

        item.arrowBtn.interactable = true;
    }

    /// <summary>
    /// Same deduct-after-confirm order as ReadyForHeroConfirm, for arrows.
    /// </summary>
    IEnumerator ReadyForArrowConfirm(UIArrowItem item)
    {
        AudioManager.Instance.PlaySound(clickClip);

        confirmBtn.interactable = false;
        Utility.CheckTimeStamp();
        yield return this.PostArrowService(item);
        if (confirmBtn.interactable)
            yield break;

        // update coin message
        UserData.Instance.coins -= item.Data.Price;
        this.PostArrowDone(item);
        SetCoins(UserData.Instance.coins);

        this.confirmBtn.interactable = true;
        yield return 0;
    }

    IEnumerator PostArrowService(UIArrowItem item)
    {
		yield return new WaitForSeconds (0);
        PostTimer.Instance.isPost = true;
    }

    /// <summary>
    /// Arrow counterpart of PostHeroDone: updates the selection, ownership and arrowId, then saves.
    /// </summary>
    void PostArrowDone(UIArrowItem item)
    {
        // update selected message
        // update local userdata
        if (this.selectedArrow)
            this.selectedArrow.IsSelected = false;

        this.selectedArrow = item;
        this.selectedArrow.IsSelected = true;
        item.arrowBtn.interactable = true;

        // 物品未重复购买
        if (!UserData.Instance.items.Contains(item.Data.Id)) UserData.Instance.items.Add(item.Data.Id);

        UserData.Instance.arrowId = item.Data.Id;
        messagePanel.SetActive(false);
        confirmPanel.SetActive(false);
        // save to local
        UserData.Instance.SaveData();
    }

    /// <summary>
    /// Reports a completed order id to the server. The address is set only for channel 1011. A
    /// reply whose "status" is not "SUCCESS" ends silently.
    /// </summary>
    IEnumerator PostPayToService(string OrderNo)
    {
        PostTimer.Instance.isPost = true;

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        form.AddField("orderNo", OrderNo);
        string URL = string.Empty;
        if ((int)GloablConfig.Instance.gChannelID == 1011)
        {
            URL = PaySuccessToService_IOS;
        }
        WWW www = new WWW(URL, form);
        yield return www;
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求失败,请检查你的网络。</color>");
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                if ((string)jd["status"] != "SUCCESS")
                {
                    yield break;
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }
    }

	/// <summary>
	/// Opens the nickname panel with an empty input field.
	/// </summary>
	public void ChangeNickName()
	{
		m_NickNamePanel.SetActive (true);
		m_nickNameIF.text = string.Empty;
	}

	public void ShowNickName()
	{
		m_nickName.text = LoginData.GetInstance().nickname;
	}

	/// <summary>
	/// An empty input is ignored. Otherwise the request starts and the panel closes at once,
	/// without waiting for the reply.
	/// </summary>
	void ChangeN()
	{
		if (m_nickNameIF.text.Equals (string.Empty)) return;
		StartCoroutine(PostNickNameToService(m_nickNameIF.text));
		CloseNickName ();
	}

	void CloseNickName()
	{
		m_NickNamePanel.SetActive (false);
	}

    /// <summary>
    /// Endpoint for nickname changes, built like the other addresses from Utility.postURL.
    /// </summary>
    public static string nickNameURL = Utility.postURL + "updateusername";
    /// <summary>
    /// The name is encoded with System.Text.Encoding.Default and sent as Base64 in the "username"
    /// field. Only a "SUCCESS" status updates LoginData's nickname and the menu label.
    /// </summary>
    IEnumerator PostNickNameToService(string name)
    {
        PostTimer.Instance.isPost = true;

        WWWForm form = new WWWForm();
        form.AddField("userid", LoginData.GetInstance().userID);
        form.AddField("timestamp", LoginData.GetInstance().timeStampGeted);
        form.AddField("token", LoginData.GetInstance().token);
        var data = System.Text.Encoding.Default.GetBytes(name);
        string base64 = Convert.ToBase64String(data);
        form.AddField("username", base64);
        WWW www = new WWW(nickNameURL, form);

        yield return www;

        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;

        if (www.error != null)
        {
            print(www.error);
            ShowMessage("<color=red>请求失败,请检查你的网络。</color>");
        }
        else
        {
            try
            {
                JsonData jd = JsonMapper.ToObject(www.text);
                if ((string)jd["status"] == "SUCCESS")
                {
                    LoginData.GetInstance().nickname = name;
                    ShowNickName();
                }
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }
    }

    void OnDestroy()
    {
    }
}
