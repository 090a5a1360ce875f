/*
 * Each frame it overlays this UI rect on one of two targets, matching the target's screen position
 * and size. The saved WheelSpinTutorial progress picks the starting target. ChangeTarget toggles
 * between the targets and moves the hand to a fixed offset for each.
 */
using UnityEngine;
using UnityEngine.UI;

public class OakenTutoAutoPos : MonoBehaviour {

    public RectTransform target1;
    public RectTransform target2;
    public RectTransform hand;

    private RectTransform _canvas;
    private RectTransform _rectTransform;
    private Camera mainCamera;
    private Vector2 tmpV2;
    private RectTransform target;

    // Use this for initialization
    void Start () {
        _canvas = GetComponentInParent<Canvas>().transform as RectTransform;
        _rectTransform = GetComponent<RectTransform>();
        mainCamera = Camera.main;
        tmpV2 = Vector2.zero;

        // A value of 0 starts on target1; any other value starts on target2.
        if (Singleton<SaveManager>.Instance.User.GetIntProgressPref("WheelSpinTutorial", 0) == 0)
        {
            target = target1;
            hand.anchoredPosition = new Vector3(11.1f, -138.9f);
        }
        else
        {
            target = target2;
            hand.anchoredPosition = new Vector3(-33.8f, -204.3f);
        }

    }
	
	// Update is called once per frame
    void Update () {

        tmpV2.x = _canvas.rect.width;
        tmpV2.y = _canvas.rect.height;
        // The viewport fraction is scaled by canvas size. For example, (0.5, 0.25) on a 1080x1920
        // canvas gives (540, 480).
        _rectTransform.anchoredPosition = Vector2.Scale(mainCamera.WorldToViewportPoint(target.position), tmpV2);

        tmpV2.x = target.rect.width;
        tmpV2.y = target.rect.height;
        _rectTransform.sizeDelta = tmpV2;
    }

    public void ChangeTarget()
    {
        if (target == target1)
        {
            target = target2;
            hand.anchoredPosition = new Vector3(-33.8f, -204.3f);
        }
        else
        {
            target = target1;
            hand.anchoredPosition = new Vector3(11.1f, -138.9f);
        }

    }
}
