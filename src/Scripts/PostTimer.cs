/*
 * Times out a pending post. While isPost is true the timer grows each frame, and after timeLimit
 * seconds OnTimeUp runs once and posting stops. While not posting, OnTimeUp is cleared every
 * frame, so a callback must be set while posting.
 */
using UnityEngine;
using UnityEngine.Events;

public class PostTimer : MonoBehaviour
{
    private static PostTimer instance;
    public static PostTimer Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject go = new GameObject("PostTimer");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<PostTimer>();
            }
            return instance;
        }
    }

    public float timeLimit = 10;
    public float timer;
    public UnityAction OnTimeUp;
    private bool post;

    public bool isPost
    {
        get { return post; }
        set
        {
            // Only a switch from false to true restarts the timer. Setting true again while
            // posting keeps it counting.
            if (value && !post)
            {
                timer = 0;
            }
            post = value;
        }
    }

    private void Update()
    {
        if (!post)
        {
            OnTimeUp = null;
            return;
        }
        timer += Time.deltaTime;
        if (timer > timeLimit)
        {
            post = false;
            timer = 0;
            // The callback is taken and cleared before it runs, so it may set a new OnTimeUp
            // without losing it.
            UnityAction call = OnTimeUp;
            OnTimeUp = null;
            if (call != null)
            {
                call();
            }
        }
    }
}
