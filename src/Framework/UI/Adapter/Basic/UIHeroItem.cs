/*
 * Shows one hero row as a selectable list entry. Awake finds the child widgets and sends the
 * button's click to onClick, passing this item. Refresh fills the texts from Data and loads the
 * icon asynchronously. IsSelected keeps the highlight object in step with the flag.
 */
using UnityEngine.Events;

using UnityEngine;
using UnityEngine.UI;

public class UIHeroItem : MonoBehaviour {
    #region VarialbeDefine
    /// <summary>
    /// UI 对应的数据.
    /// </summary>
    public HeroRow Data { get; set; }

    /// <summary>
    /// 按钮的响应函数.
    /// </summary>
    public UnityAction<UIHeroItem> onClick;

    /// <summary>
    /// 图片.
    /// </summary>
    private Image iconImage;

    /// <summary>
    /// 名称.
    /// </summary>
    private Text nameText;

    /// <summary>
    /// 描述.
    /// </summary>
    private Text desText;

    /// <summary>
    /// 价格.
    /// </summary>
    private Text priceText;

    /// <summary>
    /// 是否显示选择框.
    /// </summary>
    private GameObject selectedObject;

    /// <summary>
    /// 是否被选中
    /// </summary>
    private bool isSelected = false;

    /// <summary>
    /// 是否被选中
    /// </summary>
    public bool IsSelected
    {
        get { return isSelected; }
        // Setting the flag also shows or hides the highlight, so FindCtrl must have run before the
        // setter is used.
        set
        {
            isSelected = value;
            selectedObject.SetActive(value);
        }
    }

    /// <summary>
    /// 自身的Transform
    /// </summary>
    private Transform TFM;

    /// <summary>
    /// 按键
    /// </summary>
    [HideInInspector]
    public Button heroBtn;

    #endregion

    #region UnityFunctions
    private void Awake()
    {
        FindCtrl();
    }

    #endregion

    #region PrivateFunctions
    private void FindCtrl()
    {
        TFM = transform;
        iconImage = TFM.Find("ImageView/ImageIcon").GetComponent<Image>();
        nameText = TFM.Find("ImageView/TextName").GetComponent<Text>();
        desText = TFM.Find("ImageView/TextDescription").GetComponent<Text>();
        priceText = TFM.Find("ButtonPrice/TextPrice").GetComponent<Text>();
        selectedObject = TFM.Find("ImageSelected").gameObject;
        // This takes the first Button found among the children, which is the one whose clicks are
        // forwarded.
        heroBtn = GetComponentInChildren<Button>();
        heroBtn.onClick.AddListener(() =>
        {
            // onClick is read at click time, so the owner can assign it after Awake.
            if (onClick != null)
            {
                onClick(this);
            }
        });
    }

    public void Refresh()
    {
        // With no Data, the previous texts and icon stay as they were.
        if (Data == null)
        {
            return;
        }

        nameText.text = Data.Name;
        desText.text = Data.Description;
        priceText.text = Data.PriceString;
        selectedObject.SetActive(IsSelected);

        //异步优化
        ResManager.Instance.LoadAsync<Sprite>(Data.Icon, (s) =>
        {
            iconImage.sprite = s;
        });
    }
    #endregion
}
