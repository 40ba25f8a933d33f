/*
 * Scrolls content so the page holding the level item whose Data.Id equals
 * UserData.Instance.levelId is shown. Each active child is one page, inactive children take no
 * index, and without a match page 0 shows.
 */
using UnityEngine;

public class ScrollView : MonoBehaviour
{
    public RectTransform content;
    public float pageWidth = 1920;

    public void Init()
    {
        if (content == null)
        {
            content = transform.Find("Viewport/Content") as RectTransform;
        }
        int page = 0, n = 0;
        for (int i = 0; i < content.childCount; i++)
        {
            Transform board = content.GetChild(i);
            if (!board.gameObject.activeSelf)
            {
                continue;
            }
            foreach (UILevelItem item in board.GetComponentsInChildren<UILevelItem>(true))
            {
                if (item.Data != null && item.Data.Id == UserData.Instance.levelId)
                {
                    page = n;
                }
            }
            n++;
        }
        // Page 2 with a pageWidth of 1920 gives x = -3840, and y is kept.
        content.anchoredPosition = new Vector2(-page * pageWidth, content.anchoredPosition.y);
    }
}
