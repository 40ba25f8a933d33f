/*
 * Shows one store entry. On Awake it finds its child icon, name and price controls and wires the
 * buy button to raise onClick with itself. After a caller assigns Data, Refresh fills the texts,
 * loads the icon asynchronously, and then either restyles the button for a video offer or records
 * the product id.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIStoreItem : MonoBehaviour
{
    public int productNO;
    private Image iconImage;
    private Text nameText;
    private Text priceText;
    private Transform TFM;
    [HideInInspector]
    public Button buy;


    private StoreRow data;

    public StoreRow Data
    {
        get
        {
            return data;
        }
        set
        {
            data = value;
        }
    }
    public UnityAction<UIStoreItem> onClick;

    private void Awake()
    {

        FindCtrl();
    }

    void Start()
    {
 
    }
    private void FindCtrl()
    {
        TFM = transform;
        iconImage = TFM.Find("ImageView/ImageIcon").GetComponent<Image>();

        nameText = TFM.Find("ImageView/TextName").GetComponent<Text>();
        priceText = TFM.Find("ButtonPrice/TextPrice").GetComponent<Text>();
        buy = TFM.GetComponentInChildren<Button>();
        // The listener checks onClick at click time, so a handler assigned after Awake still
        // receives clicks.
        buy.onClick.AddListener(delegate()
        {
            if (onClick != null)
            {
                onClick(this);
            }
        });
        
    }

    public void Refresh()
    {
        if (Data == null) return;



        nameText.text = Data.Description;
        priceText.text = Data.PriceString;
        ResManager.Instance.LoadAsync<Sprite>(Data.Icon, delegate(Sprite s)
        {
            iconImage.sprite = s;
        });

        // When Video is 1, productNO is left unchanged, so it keeps its inspector value or the id
        // from an earlier Refresh.
        if (Data.Video == 1)
        {
            buy.GetComponent<Image>().sprite = Resources.Load<Sprite>("Texture2D/shop_watch");
            buy.transition = Selectable.Transition.ColorTint;
        }
        else
        {
            productNO = Data.Id;
        }
    }
}
