/*
 * Shows one arrow table row as a list item and reports clicks on its button through onClick,
 * passing the item itself. Awake finds the child widgets by fixed paths, so the item's hierarchy
 * must contain them before Refresh or IsSelected is used.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIArrowItem : MonoBehaviour
{
    public ArrowRow Data { get; set; }

    public UnityAction<UIArrowItem> onClick;

    private Image iconImage;
    private Text nameText;
    private Text desText;
    private Text priceText;
    private GameObject selectedObject;
    private bool isSelected = false;

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            isSelected = value;
            // Awake must have run first, since selectedObject is found there.
            selectedObject.SetActive(value);
        }
    }

    [HideInInspector]
    public Button arrowBtn;

    private void Awake()
    {
        Transform tfm = transform;
        iconImage = tfm.Find("ImageView/ImageIcon").GetComponent<Image>();
        nameText = tfm.Find("ImageView/TextName").GetComponent<Text>();
        desText = tfm.Find("ImageView/TextDescription").GetComponent<Text>();
        priceText = tfm.Find("ButtonPrice/TextPrice").GetComponent<Text>();
        selectedObject = tfm.Find("ImageSelected").gameObject;
        // This is the first active Button on this object or below it. In the template built by
        // Scenes, that is ButtonPrice.
        arrowBtn = GetComponentInChildren<Button>();
        arrowBtn.onClick.AddListener(() =>
        {
            if (onClick != null)
            {
                onClick(this);
            }
        });
    }

    public void Refresh()
    {
        if (Data == null)
        {
            return;
        }
        nameText.text = Data.Name;
        desText.text = Data.Description;
        priceText.text = Data.PriceString;
        selectedObject.SetActive(IsSelected);
        // ResManager calls back before returning, so the icon is set within Refresh. A missing
        // icon leaves the sprite null.
        ResManager.Instance.LoadAsync<Sprite>(Data.Icon, (s) =>
        {
            iconImage.sprite = s;
        });
    }
}
