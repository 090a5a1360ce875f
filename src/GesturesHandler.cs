/*
 * Turns gesture callbacks (tap, drag, long press, finger up and down) into Messenger broadcasts,
 * passing them through an enable flag and an optional whitelist. Messenger events feed the gating
 * state: whether a bomb is being dragged, whether the cannon has lost focus, whether control is
 * enabled, and which messages may pass. Update records, at each new press, whether the pointer is
 * over a UI object, and a tap then skips "Shoot". Drags broadcast "BombMoved" with a world
 * position during a bomb drag, otherwise "FingerMoved" with the screen delta.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class GesturesHandler : MonoBehaviour {
    private bool _dragging;
    private bool _draggingBomb;
    private bool _loseFocus;
    private bool _enabled;
    private bool _overGameObject;
    /// <summary>
    /// An empty list lets every message through; once it has entries, only messages whose names
    /// match exactly are broadcast.
    /// </summary>
    private List<string> allowedBroadcasts = new List<string>();

    /// <summary>
    /// _enabled starts false, so nothing is broadcast until an "EnableControl" true arrives; the
    /// same delegates are removed in OnDestroy.
    /// </summary>
    private void Start() {
        Messenger.AddListener("BombDrag", OnBombDrag);
        Messenger.AddListener("BombDragFinished", OnBombDragFinished);
        Messenger.AddListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
        Messenger.AddListener<bool>("EnableControl", OnEnableControl);
        Messenger.AddListener<string[], bool>("FilterMessages", OnFilterMessages);
    }

    private void OnDestroy() {
        Messenger.RemoveListener("BombDrag", OnBombDrag);
        Messenger.RemoveListener("BombDragFinished", OnBombDragFinished);
        Messenger.RemoveListener<bool>("CannonLoseFocus", OnCannonLoseFocus);
        Messenger.RemoveListener<bool>("EnableControl", OnEnableControl);
        Messenger.RemoveListener<string[], bool>("FilterMessages", OnFilterMessages);
    }

    private void Update() {
        // && binds tighter than ||, so this means a mouse press, or a first touch beginning while
        // no drag is active.
        if (Input.GetMouseButtonDown(0) || !_dragging && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began) {
            _overGameObject = IsPointerOverGameObject();
        }
    }

    private void OnBombDrag() {
        _draggingBomb = true;
    }

    private void OnBombDragFinished() {
        _draggingBomb = false;
    }

    private void OnCannonLoseFocus(bool loseFocus) {
        if (loseFocus) {
            GameController.instance.cannon.drawer.Hide(false);
        } else {
            GameController.instance.cannon.drawer.DrawLong(GameController.instance.cannon.GetDrawLongData());
        }
        // The flag changes only after 0.1 s, so gestures handled in that window still see the
        // previous focus state.
        StartCoroutine(DelayedOnCannonLoseFocus(loseFocus));
    }

    private void OnEnableControl(bool enableControl) {
        _enabled = enableControl;
    }

    /// <summary>
    /// An empty array clears the whitelist whatever replace says, which lets all messages pass
    /// again; otherwise names are appended, after clearing first when replace is true.
    /// </summary>
    private void OnFilterMessages(string[] messages, bool replace) {
        if (messages.Length == 0) {
            allowedBroadcasts.Clear();
        } else {
            if (replace) {
                allowedBroadcasts.Clear();
            }
            allowedBroadcasts.AddRange(messages);
        }
    }

    private System.Collections.IEnumerator DelayedOnCannonLoseFocus(bool loseFocus) {
        yield return new WaitForSeconds(0.1f);
        _loseFocus = loseFocus;
    }

    private void OnTap(TapGesture gesture) {
        // "Tap" is sent on every tap with its world point, while "Shoot" also needs no drag, no UI
        // under the press and cannon focus.
        if (!_dragging && !_overGameObject && !_loseFocus) {
            SendBroadcast("Shoot");
        }
        SendBroadcast("Tap", Camera.main.ScreenToWorldPoint(gesture.Position));
    }

    private void OnDrag(DragGesture gesture) {
        // Only x and y of the screen delta are used; z stays 0.
        Vector3 delta = new Vector3(gesture.DeltaMove.x, gesture.DeltaMove.y);
        if (gesture.State == GestureRecognitionState.Started) {
            _dragging = true;
            if (_draggingBomb) {
                SendBroadcast("BombMoved", Camera.main.ScreenToWorldPoint(gesture.Position));
            } else if (!_loseFocus) {
                SendBroadcast("FingerMoved", delta);
            }
        } else if (gesture.State == GestureRecognitionState.InProgress && _dragging) {
            if (gesture.DeltaMove.magnitude > 0f) {
                if (_draggingBomb) {
                    SendBroadcast("BombMoved", Camera.main.ScreenToWorldPoint(gesture.Position));
                } else if (!_loseFocus) {
                    SendBroadcast("FingerMoved", delta);
                }
            }
        }
        if (gesture.State == GestureRecognitionState.Ended) {
            _dragging = false;
        }
    }

    private void OnLongPress(LongPressGesture gesture) {
        SendBroadcast("LongPress");
    }

    private void OnFingerUp(FingerUpEvent e) {
        SendBroadcast("FingerUp");
    }

    private void OnFingerDown(FingerDownEvent e) {
        SendBroadcast("FingerDown");
    }

    private bool IsPointerOverGameObject() {
        bool over = false;
        if (EventSystem.current != null) {
            // -1 is the mouse pointer id; with touches present, the first finger's id is checked
            // instead.
            int pointerId = Input.touchCount > 0 ? Input.GetTouch(0).fingerId : -1;
            // A currently selected UI object also counts as being over UI.
            over = EventSystem.current.IsPointerOverGameObject(pointerId) || EventSystem.current.currentSelectedGameObject != null;
        }
        return over;
    }

    private void SendBroadcast(string message) {
        SendBroadcast(message, null);
    }

    /// <summary>
    /// Both branches broadcast the same way; the whitelist only decides whether a message is sent.
    /// </summary>
    private void SendBroadcast(string message, Vector3? parameter) {
        if (_enabled) {
            if (allowedBroadcasts.Count == 0) {
                if (!parameter.HasValue) {
                    Messenger.Broadcast(message);
                } else {
                    Messenger.Broadcast<Vector3>(message, parameter.Value);
                }
            } else if (allowedBroadcasts.Contains(message)) {
                if (!parameter.HasValue) {
                    Messenger.Broadcast(message);
                } else {
                    Messenger.Broadcast<Vector3>(message, parameter.Value);
                }
            }
        }
    }
}
