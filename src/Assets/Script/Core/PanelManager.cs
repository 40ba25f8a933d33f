/*
 * Reacts to UI panels being enabled, keyed on the object's name. The menu and BanQuanPanel send
 * SDK.TDEvent, and the menu and level-over panel sometimes call TuiSongManager.ins.ShowSPPanle
 * with a shareType of 1 to 5. Its counters are static, so all instances share them.
 */
using UnityEngine;

public class PanelManager : MonoBehaviour
{
    private static bool isFirst;
    private static int num = 1;

    private void OnEnable()
    {
        if (transform.name == "MenuPanel")
        {
            SDK.TDEvent(1);
            // The first menu opening only sets the flag; each later opening shows the panel with a
            // 15% chance.
            if (!isFirst)
            { 
                isFirst = true; 
            } 
            else
            { 
                if (Random.value < 0.15f)
                {
                    Debug.Log("11");
                    int shareType = Random.Range(1, 6);
                    TuiSongManager.ins.ShowSPPanle(shareType);
                }
            }

        }
        if (transform.name == "ModePanel")
        {  
            
        }
        if (transform.name == "LevelPanel")
        {
            
        }
        if (transform.name == "HeroPanel")
        {
            
        }
        if (transform.name == "ArrowPanel")
        {
            
        }
        if (transform.name == "GamePanel")
        {
            
        }
        if (transform.name == "StorePanel")
        {
            
        }
        if (transform.name == "LevelOverPanel")
        {
            
        }
        if (transform.name == "BanQuanPanel")
        {
            SDK.TDEvent(0);
        }
        if(transform.name == "LevelOverPanel")
        {
            if (Random.value < 0.1f)
            {
                int shareType = Random.Range(1, 6);
                TuiSongManager.ins.ShowSPPanle(shareType);
                num = 1;
            }
            else
            {
                // num counts openings that had no random show. Starting from 1, the third opening
                // reaches 3, shows the panel, resets num to 1 and then increments it to 2.
                if(num %3 == 0)
                {
                    int shareType = Random.Range(1, 6);
                    TuiSongManager.ins.ShowSPPanle(shareType);
                    num = 1;
                }
                num++;
            }
        }
        if (transform.name == "EndlessOverPanel")
        {
            
        }
    }

}
