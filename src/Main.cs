/*
 * The first instance becomes the static Instance and later duplicates destroy themselves. It loads
 * user data before starting the table-loading coroutine.
 */
using UnityEngine;

public class Main : MonoBehaviour
{
    private static Main Instance { get; set; }

    private void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        //读取配置数据
        UserData.Instance.LoadData();

        StartCoroutine(TableManager.Instance.LoadDataAsync(this));
    }

    private void Update()
    {
     
    }

    private void OnApplicationQuit()
    {

    }
}
