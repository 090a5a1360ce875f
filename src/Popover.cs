using UnityEngine;

// Base of the game's pop-up screens. A popover is made from its prefab on first use, shows and
// hides by activating its object, and keeps its own frame rate while it is on screen.
public class Popover : MonoBehaviour, ITargetFrameRateDefiner
{
    protected Animator _animator;
    protected bool initialized;

    public bool IsShowed
    {
        get { return gameObject.activeSelf; }
    }

    // Instantiates the prefab loaded from that Resources path under the GameObject named
    // canvasName (left at the root when there is none) and returns its Popover.
    public static Popover InstantiatePopover(string prefab, string canvasName, Vector3 position = default(Vector3))
    {
        GameObject canvas = GameObject.Find(canvasName);
        GameObject go = Instantiate(Resources.Load<GameObject>(prefab), canvas != null ? canvas.transform : null);
        go.transform.localPosition = position;
        return go.GetComponent<Popover>();
    }

    public virtual void Init()
    {
        _animator = GetComponent<Animator>();
        initialized = true;
    }

    protected virtual void Start()
    {
        if (!initialized)
        {
            Init();
        }
    }

    protected virtual void OnEnable()
    {
        SetTargetFrameRate();
    }

    protected virtual void OnDisable()
    {
    }

    // Subclasses that handle the back key override this, and so leave the frame rate to the
    // scene.
    protected virtual void Update()
    {
        SetTargetFrameRate();
    }

    // 60 fps while the popover animates on screen; the scene's own definer sets its rate back
    // when the overlay hides.
    public virtual void SetTargetFrameRate()
    {
        if (Application.targetFrameRate != 60)
        {
            Application.targetFrameRate = 60;
        }
    }

    public virtual void Show()
    {
        if (!initialized)
        {
            Init();
        }
        gameObject.SetActive(true);
        if (_animator != null)
        {
            _animator.enabled = true;
            _animator.Play("Show");
        }
    }

    public virtual void Hide()
    {
        Deactivate();
    }

    public virtual void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
