/*
 * Holds the player's progress and choices in one lazily created shared instance and keeps part of
 * it in PlayerPrefs. Only coins, bestScore, levelId, maxLevel, heroId, arrowId and items are
 * loaded and saved; the other fields live only in memory.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserData
{
    private static UserData instance;
    public static UserData Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new UserData();
            }
            return instance;
        }
    }

    public int coins;
    public int bestScore;
    public BattleMode mode = BattleMode.LEVEL;
    public int levelId = 1;
    public int maxLevel = 1;
    public int heroId = -1;
    public int arrowId = -1;
    public List<int> items = new List<int>();
    public bool isOpenStroe;
    public int coinNotPost;
    public List<RankData> rankList = new List<RankData>();
    public List<RankData> myRankList = new List<RankData>();

    public void LoadData()
    {
        coins = PlayerPrefs.GetInt("coins", 0);
        bestScore = PlayerPrefs.GetInt("bestScore", 0);
        levelId = PlayerPrefs.GetInt("levelId", 1);
        maxLevel = PlayerPrefs.GetInt("maxLevel", 1);
        heroId = PlayerPrefs.GetInt("heroId", -1);
        arrowId = PlayerPrefs.GetInt("arrowId", -1);
        // items is stored as comma-separated ids: "1,3" loads as [1, 3], and an empty string gives
        // an empty list because empty pieces are skipped.
        items = new List<int>();
        foreach (string s in PlayerPrefs.GetString("items", "").Split(','))
        {
            if (s.Length > 0)
            {
                items.Add(int.Parse(s));
            }
        }
    }

    public void SaveData()
    {
        PlayerPrefs.SetInt("coins", coins);
        PlayerPrefs.SetInt("bestScore", bestScore);
        PlayerPrefs.SetInt("levelId", levelId);
        PlayerPrefs.SetInt("maxLevel", maxLevel);
        PlayerPrefs.SetInt("heroId", heroId);
        PlayerPrefs.SetInt("arrowId", arrowId);
        // An empty list saves as an empty string, which LoadData reads back as an empty list.
        PlayerPrefs.SetString("items", string.Join(",", items));
    }
}
