/*
 * Checks the login scene against the local game server and the start-up data. It covers a guest
 * login that reaches the menu with a token and a fresh timestamp, and a login that stays put with
 * the server stopped. It also checks loading and saving of UserData and the tables, panel events
 * and promos, and the PostTimer watchdog.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoginTests
{
    [Fact]
    public void GuestLoginReachesTheMenuWithAToken()
    {
        Play.Menu();
        LoginData ld = LoginData.GetInstance();
        Assert.False(string.IsNullOrEmpty(ld.token));
        Assert.True(ld.userID > 0);
        // enCode must equal the digest Utility.MD5Encrypt builds from unionID, publicKey and
        // timeStamp.
        Assert.Equal(Utility.MD5Encrypt(ld.unionID + ld.publicKey + ld.timeStamp), ld.enCode);
        Assert.True(Play.Active("Canvas/MenuPanel"));
        Assert.Equal(SystemInfo.deviceName, Play.Text("Canvas/MenuPanel/nickname/Text"));
        Utility.CheckTimeStamp();
        Assert.True(Utility.isTimeValid);
    }

    [Fact]
    public void WithTheServerDownTheLoginStaysAndTheLicenceCheckRefuses()
    {
        // The server is stopped for this test only; Scenes.Setup in finally restores the shared
        // setup even when an assertion fails.
        Scenes.Server.Stop();
        try
        {
            Play.Start();
            Engine.Run(2);
            Assert.Equal("Login", SceneManager.GetActiveScene().name);
            Assert.True(string.IsNullOrEmpty(LoginData.GetInstance().token));
            Utility.CheckTimeStamp();
            Assert.False(Utility.isTimeValid);
            Assert.False(Engine.Quitting);
            UpKey up = Object.FindObjectOfType<UpKey>();
            BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            // UpKey's private key field is set from its own GetPublicKey through reflection, and
            // CheckLocal must still refuse.
            typeof(UpKey).GetField("key", f).SetValue(up, typeof(UpKey).GetMethod("GetPublicKey", f).Invoke(up, null));
            Assert.False((bool)typeof(UpKey).GetMethod("CheckLocal", f).Invoke(up, null));
        }
        finally
        {
            Scenes.Setup();
        }
    }

    [Fact]
    public void MainLoadsTheSavedPlayerAndTheTables()
    {
        // Saved values passed to Play.Start come back through UserData, with "1,3" loading as [1,
        // 3]; a save, a reset to 0 and a load then round-trip the value 5.
        Play.Start("coins", 77, "maxLevel", 12, "items", "1,3");
        Assert.Equal(77, UserData.Instance.coins);
        Assert.Equal(12, UserData.Instance.maxLevel);
        Assert.Equal(new[] { 1, 3 }, UserData.Instance.items);
        UserData.Instance.coins = 5;
        UserData.Instance.SaveData();
        UserData.Instance.coins = 0;
        UserData.Instance.LoadData();
        Assert.Equal(5, UserData.Instance.coins);

        TableManager t = TableManager.Instance;
        Assert.True(t.LevelTable.RowCount > 40);
        // Index 1 of the level table holds id 2, and the hero and arrow tables both begin with id
        // -1.
        Assert.Equal(2, t.LevelTable.GetRows()[1].Id);
        Assert.Equal("第3关", t.LevelTable.GetRow(3).Name);
        Assert.Equal(-1, t.HeroTable.GetRows()[0].Id);
        Assert.Equal(0, t.HeroTable.GetRow(-1).Price);
        Assert.Equal(-1, t.ArrowTable.GetRows()[0].Id);
        Assert.Equal(5, t.StoreTable.RowCount);
        Assert.Equal(0.01f, t.StoreTable.GetRow(5).Price);
        Assert.Single(t.StoreTable.GetRows(), r => r.Video == 1);
        Assert.True(t.RankTable.GetRows()[0].Score > t.RankTable.GetRows()[1].Score);
    }

    [Fact]
    public void PanelsSendTheirEventsAndShowPromos()
    {
        Play.Menu();
        Assert.Contains("SDK TDEvent 0", Play.Log);
        Assert.Contains("SDK TDEvent 1", Play.Log);
        TuiSongManager.ins.shown.Clear();
        SceneManager.LoadScene("Battle");
        Engine.Run(0.5f);
        GameObject over = Play.Go("Canvas/LevelOverPanel");
        // Opening and closing the level-over panel three times must show at least one promo panel.
        for (int i = 0; i < 3; i++)
        {
            over.SetActive(true);
            over.SetActive(false);
        }
        Assert.NotEmpty(TuiSongManager.ins.shown);
    }

    [Fact]
    public void TheWatchdogCallsOnceAfterItsLimitAndDropsAnEndedRequest()
    {
        Play.Start();
        int calls = 0;
        // With a request pending, the watchdog calls nothing within 5 seconds, calls once by 11
        // seconds, and does not call again over the next 11.
        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = () => calls++;
        Engine.Run(5);
        Assert.Equal(0, calls);
        Engine.Run(6);
        Assert.Equal(1, calls);
        Engine.Run(11);
        Assert.Equal(1, calls);

        PostTimer.Instance.isPost = true;
        PostTimer.Instance.OnTimeUp = () => calls++;
        Engine.Run(1);
        // Ending the request and zeroing timer part-way means that, when isPost is set again and
        // 11 seconds pass, no further call is made.
        PostTimer.Instance.isPost = false;
        PostTimer.Instance.timer = 0;
        Engine.Run(1);
        PostTimer.Instance.isPost = true;
        Engine.Run(11);
        Assert.Equal(1, calls);
    }
}
