/*
 * Handles taps on world-space map objects that have colliders. OnMouseDown stores the press time.
 * On release, the tap is dropped if any UI-layer object is under the pointer, the map is being
 * dragged, the menu is not shown or the press lasted 0.8 s or more. Otherwise each interactable
 * MapButton hit by a physics ray is scored by screen distance, and only the closest receives
 * OnClick, which refuses while map buttons are blocked unless ignoreBlock is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

[RequireComponent(typeof(Collider))]
public class MapButton : MonoBehaviour
{
    #region protected variables

    protected bool interactable;

    #endregion

    #region private variables

    private float timeStamp;

    #endregion

    #region protected functions

    protected virtual void Start()
    {
        // The drag listener is added only above the lowest quality, though OnDestroy removes it in
        // every case.
        if (AppConfig.Instance.Quality != QualityLevel.LOWEST)       
        {
            Messenger.AddListener("CameraDrag", OnMapDragged);
        }
    }

    protected virtual void OnDestroy()
    {
        Messenger.RemoveListener("CameraDrag", OnMapDragged);
    }

    protected virtual void OnMapDragged()
    {
    }

    #endregion

    #region private functions

    private void OnMouseDown()
	{
        timeStamp = Time.unscaledTime;
    }

	void OnMouseUpAsButton()
	{
		if (EventSystem.current != null)
		{
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
			pointerEventData.position = Input.mousePosition;
			List<RaycastResult> raycastResultList = new List<RaycastResult>();

			EventSystem.current.RaycastAll(pointerEventData, raycastResultList);

			// Do not raycast through UI
			foreach (RaycastResult rr in raycastResultList)
			{
				if (rr.gameObject.layer == LayerMask.NameToLayer("UI"))
				{
					return;
				}
			}

            if (!MapDragLinear.Instance.drag && MenuController.menuShowed && Time.unscaledTime - timeStamp < 0.8f)
            {
                // Find closest object, which is the one that must be interactable
                RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(pointerEventData.position));

                Dictionary<MapButton, float> directions = new Dictionary<MapButton, float>();
                foreach (RaycastHit hit in hits)
                {
                    MapButton mapButton = hit.collider.GetComponent<MapButton>();
                    if (mapButton != null && mapButton.interactable)
                    {
                        // Distance is measured to a point 0.8 units above the button, projected to
                        // the screen; with buttons 30 and 120 pixels from the tap, the first one
                        // gets the click.
                        Vector2 p = Camera.main.WorldToScreenPoint(mapButton.transform.position + Vector3.up * 0.8f);
                        directions.Add(mapButton, (p - pointerEventData.position).magnitude);
                    }
                }

                // The search starts from this button scored at Screen.width if it is interactable,
                // or else from no button, in which case the first candidate is taken.
                KeyValuePair<MapButton, float> minDist = new KeyValuePair<MapButton, float>(interactable ? this : null, Screen.width);
                foreach (KeyValuePair<MapButton, float> dist in directions)
                {
                    if (minDist.Key == null || (dist.Value < minDist.Value))
                    {
                        minDist = dist;
                    }
                }

                if (minDist.Key != null)
                {
                    minDist.Key.OnClick(false);
                }
            }
		}
    }

    #endregion

    #region public functions

    public virtual bool OnClick(bool ignoreBlock = false)
    {
        if (MapController.blockMapButtons && !ignoreBlock)
        {
            return false;
        }

        return true;
    }

    #endregion
}
