/*
 * Displays one level entry as a clickable button. Awake finds the lock image, the single-digit
 * image and the two-digit images by child name. Assigning Data loads digit sprites from Resources,
 * and Refresh shows the selection and lock overlays from IsSelected and IsLocked. Data must be set
 * only after Awake has run, because the setter writes to the images found there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
public class UILevelItem : MonoBehaviour
{
    private string levelPath = "Texture2D/Level_";
    private GameObject lockObject;
    public GameObject selectedImg;
    private Image levelSingle;
    private Image levelDualLeft;
    private Image levelDualRight;

    private LevelRow data;
    public bool IsLocked
    {
        get; set;
    }

    public bool IsSelected
    {
        get; set;
    }

    public UnityAction<UILevelItem> onClick;

    public LevelRow Data
    {
        get
        {
            return data;
        }

        set
        {
            data = value;
            // Ids below 10 use one digit image. Larger ids are split into tens and units: for
            // example, Id 27 loads Level_2 on the left and Level_7 on the right.
            if (data.Id < 10)
            {
                levelSingle.sprite = Resources.Load<Sprite>(levelPath + data.Id);
                levelSingle.gameObject.SetActive(true);
            }
            else
            {
                levelDualLeft.sprite = Resources.Load<Sprite>(levelPath + (data.Id / 10));
                levelDualRight.sprite = Resources.Load<Sprite>(levelPath + (data.Id % 10));
                levelDualLeft.gameObject.SetActive(true);
                levelDualRight.gameObject.SetActive(true);
            }
            
        }
    }

    private void Awake()
    {
        FindCtrl();
    }

    private void FindCtrl()
    {
        Transform tfm = transform;
        lockObject = tfm.Find("ImageLock").gameObject;
        levelSingle = tfm.Find("ImageSingle").GetComponent<Image>();
        levelDualLeft = tfm.Find("ImageDualLeft").GetComponent<Image>();
        levelDualRight = tfm.Find("ImageDualRight").GetComponent<Image>();

        // onClick is read at click time, so a handler can be assigned after Awake and still
        // receive this item.
        GetComponent<Button>().onClick.AddListener(delegate () {
            if (onClick != null)
            {
                onClick(this);
            }
        });
    }

    public void Refresh()
    {
        // Nothing is updated until Data is assigned, so flags set earlier only appear on a later
        // Refresh call.
        if (Data == null)
        {
            return;
        }
        selectedImg.SetActive(IsSelected);
        lockObject.SetActive(IsLocked);
    }
}
