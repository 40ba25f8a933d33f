/*
 * Shows one ranking row. Awake finds the rank, nickname and score text children by name. Refresh
 * copies the current RankData into them and does nothing while Data is null.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;

public class UIRankItem : MonoBehaviour
{
    Text ID;
    Text score;
    Text rank;
    Transform TFM;
    public RankData Data
    {
        get; set;
    }
    void Awake()
    {
        FindCtrl();
    }

    void Start()
    {

    }

    void FindCtrl()
    {
        TFM = transform;
        ID = TFM.Find("TextUID").GetComponent<Text>();
        score = TFM.Find("TextScore").GetComponent<Text>();
        rank = TFM.Find("TextRank").GetComponent<Text>();

    }

    public void Refresh()
    {
        if (Data == null)
        {
            return;
        }
        rank.text = Data.rank.ToString();
        ID.text = Data.nickname;
        score.text = Data.score.ToString();
    }


}
