/*
 * Moves this object's local z between minPos and maxPos according to a ScrollRect's vertical
 * position, with overscroll past either end mapped into a thin elastic margin instead of beyond
 * the range. The scroll content is sized from the z range, so scroll distance follows world
 * distance, and each scroll change broadcasts CameraDrag so other map objects can refresh. Start
 * sizes the content before placing the initial position, and loading user info places it again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class MapDragLinear : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so the most recently awakened instance is the one exposed here.
    /// </summary>
    public static MapDragLinear Instance;
	[Range(1f, 20f)]
	public float scrollSpeedFactor = 8.8f;
	[Range(0.01f, 1f)]
	public float elasticPower = 0.5f;
	public float elasticQuantity = 40f;
	public float minPos = -247.5f, maxPos = 80f;
	
    public float levelPositionOffset = 55;
    public ScrollRect scrollRect;
    [System.NonSerialized]
    public bool drag;
	[System.NonSerialized]
	public float elasticPortion;

    private Vector3 mainCameraTempPos;
    private Transform _transform;
    private RectTransform _scrollTransform;
    private float mouseScrollWheelFactor;

    void Awake()
    {
        Instance = this;
        _transform = transform;
    }
	
	protected virtual void Start () {
        // Negative, so moving the wheel forward lowers the normalized position; one wheel unit
        // moves it by 1/35.
        mouseScrollWheelFactor = -1f / 35f;

        mainCameraTempPos = _transform.localPosition;

        Messenger.AddListener("UserInfoLoaded", OnUserInfoLoaded);

        RecalculateDragValues();
		scrollRect.onValueChanged.AddListener(OnValueChanged);
        
        scrollRect.verticalNormalizedPosition = MapController.instance.GetInitialCameraPosition(minPos, maxPos, levelPositionOffset);
        PopoverScrollFramerate.AddTo(scrollRect, MapController.instance);
        // This explicit broadcast gives listeners the starting camera position even before any
        // scroll change.
        BroadcastCameraDrag();
    }

	public void RecalculateDragValues()
	{
        if (_scrollTransform == null) _scrollTransform = scrollRect.content.GetComponent<RectTransform>();
        // With the defaults the range is 80 - (-247.5) = 327.5, so the content height is about
        // 2882.
        _scrollTransform.sizeDelta = new Vector2(0, (maxPos - minPos) * scrollSpeedFactor); // Elastica el scroll del mapa
		// Fraction of the content height reserved at each end for overscroll; 40 / 2882 is about
		// 0.014 with the defaults.
		elasticPortion = elasticQuantity / _scrollTransform.sizeDelta.y;
	}

	protected virtual void OnDestroy() {
        Messenger.RemoveListener("UserInfoLoaded", OnUserInfoLoaded);
		scrollRect.onValueChanged.RemoveListener (OnValueChanged);
	}

	protected virtual void Update()
	{
		scrollRect.verticalNormalizedPosition += Input.GetAxis("Mouse ScrollWheel") * mouseScrollWheelFactor;

		mainCameraTempPos.z = Mathf.Lerp(minPos, maxPos, GetActualPosition(scrollRect.verticalNormalizedPosition));
        // True only when the object moved more than 0.1 units this frame.
        drag = Mathf.Abs(mainCameraTempPos.z - _transform.localPosition.z) > 0.1f;
        _transform.localPosition = mainCameraTempPos;
	}

	protected void OnValueChanged(Vector2 value)
	{
        BroadcastCameraDrag();
    }

    void BroadcastCameraDrag()
    {
        Messenger.Broadcast("CameraDrag");
    }

    private void OnUserInfoLoaded()
    {
        scrollRect.verticalNormalizedPosition = MapController.instance.GetInitialCameraPosition(minPos, maxPos, levelPositionOffset);
        // Delayed by method name, so the string must keep matching BroadcastCameraDrag.
        Invoke("BroadcastCameraDrag", 0.3f);
    }

	/// <summary>
	/// Inside 0..1 the result is squeezed into elasticPortion..1-elasticPortion, and an overscroll
	/// of up to elasticPower fills the remaining margin. With elasticPower 0.5, a position of -0.25
	/// gives half of elasticPortion; anything further out is clamped to 0 or 1.
	/// </summary>
	private float GetActualPosition(float scrollPosition)
	{
		if (scrollPosition >= 0f && scrollPosition <= 1f)
		{
			// la posición del scrollbar está entre 0 y 1. Devolvemos la posición actual
			return MathUtils.Remap(scrollPosition, 0f, 1f, elasticPortion, 1f -  elasticPortion);
		}
		else if (scrollPosition < 0f)
		{
			// La posición está entre - releastiseFactor y 0. Devolvemos el valor proporcional en el index cero del array
			return Mathf.Max(MathUtils.Remap(scrollPosition, - elasticPower, 0f, 0f, elasticPortion), 0f);
		}
		else
		{
			// la posición está entre 1 y 1 + releastiseFactor. Devolvemos el valor proporcional en el último index del array
			return Mathf.Min(MathUtils.Remap(scrollPosition, 1f, 1f + elasticPower, 1f - elasticPortion, 1f), 1f);
		}
    }
}
