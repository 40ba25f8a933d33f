/*
 * Drives the login screen. Awake wires the login button and hides it, and Start either shows the
 * button or starts authorizing at once. Ahthorizing fills the shared LoginData singleton with an
 * id, a nickname and a hash, then starts the login post coroutine. Guest, Android and IOSKuai1
 * channels use the device identity directly. Other channels ask the platform plugin, guarded by a
 * ten second timer that re-enables the button. Because IsLoginByWX returns false, Start calls
 * Ahthorizing right away and the button stays hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Controller;


public class UILogin : MonoBehaviour
{

    public Button login;
    public Text test;
    public Text test1;

    public AudioClip clickClip;

    private void Awake()
    {
        login.onClick.AddListener(delegate ()
        {
            Ahthorizing();
        });
        login.interactable = true;

        // Stays hidden until Start decides whether a manual login button is needed.
        login.gameObject.SetActive(false);

    }

    // Use this for initialization
    void Start()
    {
        if (IsLoginByWX())
        {
            login.gameObject.SetActive(true);
        }
        else
        {
            Ahthorizing();
        }
    }

    private bool IsLoginByWX()
    {
        return false;
    }

    private void AhthorizingOutTime()
    {
        login.interactable = true;
    }

    private void Ahthorizing()
    {
        // Disabled to block repeated taps while a login is pending. It is re-enabled by the SDK
        // callback or by the timeout.
        login.interactable = false;
        if (GloablConfig.Instance.gChannelID == GloablConfig.Platform.Guest
            || GloablConfig.Instance.gChannelID == GloablConfig.Platform.Android
            || GloablConfig.Instance.gChannelID == GloablConfig.Platform.IOSKuai1)
        {
            // Encrypt reads unionID, so it has to run after unionID is set here.
            LoginData.GetInstance().unionID = SystemInfo.deviceUniqueIdentifier;
            LoginData.GetInstance().nickname = SystemInfo.deviceName;
            Debug.Log("YZTag " + SystemInfo.deviceName + "  " + SystemInfo.deviceUniqueIdentifier);
            LoginData.GetInstance().enCode = Encrypt();
           StartCoroutine(Utility.PostLoginService());
            // The next line overwrites this value, so test ends up showing LoginData.test.
            test.text = LoginData.GetInstance().enCode;
            test.text = LoginData.GetInstance().test;
        }
        else
        {
            // This timeout only re-enables the button; each SDK callback cancels it.
            Invoke("AhthorizingOutTime", 10);
            if (IsLoginByWX()) //微信登录
            {
                Debug.Log("YZTag SDKLoginWX");
                PlatformPlugins.Instance().Plugins.SDKLoginWX((p, pID, pName) =>
                {
                    Debug.Log("YZTag " + pName);
                    if (p == PayResult.Success)
                    {
                        LoginData.GetInstance().unionID = pID;
                        LoginData.GetInstance().nickname = pName;
                        LoginData.GetInstance().enCode = Encrypt();
                        StartCoroutine(Utility.PostLoginService());
                        test.text = LoginData.GetInstance().enCode;
                        test.text = LoginData.GetInstance().test;
                    }
                    else
                    {
                        test1.text = "<color=red>授权失败，请检查你的网络</color>";
                    }
                    CancelInvoke("AhthorizingOutTime");
                    login.interactable = true;
                });
            }
            else
            {
                Debug.Log("YZTag SDKLogin");
                PlatformPlugins.Instance().Plugins.SDKLogin((p, pID, pName) =>
                {
                    Debug.Log("YZTag " + pName);
                    if (p == PayResult.Success)
                    {
                        LoginData.GetInstance().unionID = pID;
                        LoginData.GetInstance().nickname = pName;
                        LoginData.GetInstance().enCode = Encrypt();
                        StartCoroutine(Utility.PostLoginService());
                        test.text = LoginData.GetInstance().enCode;
                        test.text = LoginData.GetInstance().test;
                    }
                    else
                    {
                        //快驰SDK首次登录失败后 会导致sdk登录完全挂掉
                        if (GloablConfig.Instance.gChannelID == GloablConfig.Platform.IOSKuai)
                        {
                            Debug.Log("YZTag ResetLogin");
                            // On IOSKuai only, the whole authorization is retried after half a
                            // second, and this happens again on each failure.
                            Invoke("Ahthorizing", 0.5f);
                        }
                        test1.text = "<color=red>授权失败，请检查你的网络</color>";
                }
                // Cancelling here keeps the pending timeout from firing after the callback has
                // already re-enabled the button.
                CancelInvoke("AhthorizingOutTime");
                    login.interactable = true;
                });
            }
        }
        // The click sound plays on every call, including the automatic one from Start.
        AudioManager.Instance.PlaySound(clickClip);
    }


    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Concatenates unionID, publicKey and a fresh timestamp in that order and hashes them with
    /// MD5. The timestamp is also stored in LoginData, so each call replaces it.
    /// </summary>
    private string Encrypt()
    {
        LoginData.GetInstance().timeStamp = Utility.GetTimeStamp().ToString();
        string md5 = LoginData.GetInstance().unionID + LoginData.GetInstance().publicKey + LoginData.GetInstance().timeStamp;
        return Utility.MD5Encrypt(md5);
    }
}
