/*
 * Shows one modal popover in several modes, driven by Messenger events that Start subscribes and
 * OnDestroy removes: a loading spinner, a waiting message, a dismissable message, a confirmation,
 * a restart notice and a local-versus-cloud data conflict chooser. Each Show method switches which
 * panels and buttons are active, calls Show only when the popover is not already up, and sets
 * IsShowed and IsWaiting. A message that arrives while another non-waiting alert is visible is
 * queued. Queued messages are replayed one at a time after the popover is disabled. Accept and
 * Cancel hide the popover through UIController, run the stored callback once, then clear both
 * callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlertsLoadingPopover : Popover {
    private float defaultCheckTime;
    private readonly float MAX_CHECK_TIME;

    public GameObject genericLoading;
    public GameObject messagePanel;
    public GameObject conflictPanel;

    public GameObject waitingImage;
    public GameObject acceptButton;
    public GameObject closeButton;
    public GameObject okButton;
    public UnityEngine.UI.Text infoText;

    public UnityEngine.UI.Text localCoins;
    public UnityEngine.UI.Text localProgress;
    public UnityEngine.UI.Text cloudCoins;
    public UnityEngine.UI.Text cloudProgress;

    /// <summary>
    /// Gates the Escape key in Update. Only ShowMessage and ShowConfirmationMessage set it true;
    /// the loading, waiting, restart and conflict modes and Hide set it false.
    /// </summary>
    bool canBeClosed = false;

    /// <summary>
    /// ShowMessage stores the same callback in both fields, so it runs once whichever way the
    /// message is closed. Running either callback clears both.
    /// </summary>
    System.Action onAcceptCallback = null;
    System.Action onCancelCallback = null;

    /// <summary>
    /// Kept until SelectData runs it; a second ShowDataConflict while one is still pending does not
    /// replace it.
    /// </summary>
    System.Action<bool> onDataConflictSolvedCallback = null;

    /// <summary>
    /// Pairs a message text with its callback so a queued message can be shown later exactly as
    /// requested.
    /// </summary>
    protected class MessageObject {
        public string Message { get; private set; }
        public System.Action Callback { get; private set; }

        public MessageObject(string message, System.Action callback) {
            Message = message;
            Callback = callback;
        }
    }

    // messages accumulator
    List<MessageObject> messagesQueue = new List<MessageObject>();

    // ------------------------------------------
    public bool IsShowed {
        // True from the first Show until Hide, so repeated Show* calls switch panels without
        // calling Show again.
        get;
        private set;
    }

    /// <summary>
    /// True only in the loading and waiting modes. ShowMessage displays at once when this is true
    /// or nothing is shown; otherwise it queues behind the current alert.
    /// </summary>
    public bool IsWaiting {
        get;
        private set;
    }

    protected override void Start() {
        _animator.enabled = false;

        this.IsShowed = false;
        this.IsWaiting = false;

        base.Start();

        // subscribe to events
        //--------------------------------------------------------------------------
        Messenger.AddListener("ShowGenericLoading", ShowGenericLoading);
        Messenger.AddListener<string>("ShowWaitingMessage", ShowWaitingMessage);
        Messenger.AddListener<string, System.Action>("ShowMessage", ShowMessage);
        Messenger.AddListener<string, System.Action, System.Action>("ShowConfirmationMessage", ShowConfirmationMessage);
        // CloseLoading maps to Accept, so a callback sent with the event becomes the accept
        // callback and runs after hiding.
        Messenger.AddListener<System.Action>("CloseLoading", Accept);
        Messenger.AddListener("ShowRestartApp", ShowRestartApp);

        Messenger.AddListener<System.Action, string>("ShowCheckTransactionPopUp", OnShowCheckTransactionPopUp);

        Messenger.AddListener<FrozenUser, FrozenUser, System.Action<bool>>("ShowDataConflict", ShowDataConflict);
    }

    private void OnDestroy() {
        // unsubscribe from events
        //--------------------------------------------------------------------------
        Messenger.RemoveListener("ShowGenericLoading", ShowGenericLoading);
        Messenger.RemoveListener<string>("ShowWaitingMessage", ShowWaitingMessage);
        Messenger.RemoveListener<string, System.Action>("ShowMessage", ShowMessage);
        Messenger.RemoveListener<string, System.Action, System.Action>("ShowConfirmationMessage", ShowConfirmationMessage);
        Messenger.RemoveListener<System.Action>("CloseLoading", Accept);
        Messenger.RemoveListener("ShowRestartApp", ShowRestartApp);

        Messenger.RemoveListener<System.Action, string>("ShowCheckTransactionPopUp", OnShowCheckTransactionPopUp);

        Messenger.RemoveListener<FrozenUser, FrozenUser, System.Action<bool>>("ShowDataConflict", ShowDataConflict);
    }

    protected override void Update() {
        // Escape takes the cancel path, so it runs the cancel callback, which for a plain message
        // is the same as the accept callback.
        if (Input.GetKeyDown(KeyCode.Escape) && canBeClosed) {
            Close(false);
        }
    }

    /* We does not need to set framerate same as MenuScene */
    public override void SetTargetFrameRate() {
    }

    /* We prevent ESC will be capture in Hide */
    public override void Hide() {
        // Clearing both flags makes the next Show* call show the popover again and the next
        // ShowMessage display rather than queue.
        canBeClosed = false;

        IsShowed = false;
        IsWaiting = false;

        base.Hide();
    }

    protected override void OnDisable() {
        base.OnDisable();
        // Defers replay of the queue by a short delay instead of calling ShowMessage from inside
        // OnDisable.
        Invoke("ShowNextMessage", 0.01f);
    }

    /// <summary>
    /// Takes the oldest queued message first. After Hide, IsShowed is false, so ShowMessage
    /// displays it instead of queueing it again.
    /// </summary>
    private void ShowNextMessage() {
        if ( messagesQueue.Count > 0 ) {
            ShowMessage(messagesQueue[0].Message, messagesQueue[0].Callback);
            messagesQueue.RemoveAt(0);
        }
    }

    /// <summary>
    /// Non-closable spinner. IsWaiting lets a following ShowMessage replace it immediately.
    /// </summary>
    public void ShowGenericLoading() {
        //could not close this alert
        canBeClosed = false;

        messagePanel.SetActive(false);
        conflictPanel.SetActive(false);
        genericLoading.SetActive(true);

        if(!IsShowed) {
            Show();
            IsShowed = true;
        }

        IsWaiting = true;
    }

    /// <summary>
    /// The text is shown with the waiting image and no accept button, and Escape cannot close it.
    /// </summary>
    public void ShowWaitingMessage(string message) {
        //could not close this alert
        canBeClosed = false;

        genericLoading.SetActive(false);

        messagePanel.SetActive(true);
        conflictPanel.SetActive(false);
        acceptButton.SetActive(false);
        waitingImage.SetActive(true);
        infoText.text = message;

        if ( !IsShowed ) {
            Show();
            IsShowed = true;
        }

        IsWaiting = true;
    }

    public void ShowMessage(string message, System.Action callback = null) {
        // if there is already a message showing then just save this last message to show after the user closes the popup
        if ( IsShowed && !IsWaiting ) {
            messagesQueue.Add(new MessageObject(message, callback));
            return;
        }

        // A null callback keeps whatever callbacks were stored earlier, for example by a
        // confirmation.
        if ( callback != null ) {
            onAcceptCallback = callback;
            onCancelCallback = callback;
        }

        // show the message
        Localize acceptLoc = acceptButton.GetComponentInChildren<Localize>();
        // The "_ok" prefix selects the OK button instead of the accept button. Replace strips
        // every occurrence, not only the prefix: "_okSaved" becomes "Saved".
        if ( message.StartsWith( "_ok" ) ) {
            message = message.Replace( "_ok", string.Empty );
            okButton.SetActive( true );
            acceptButton.SetActive( false );
        }
        else {
            okButton.SetActive( false );
            acceptButton.SetActive( true );
        }
        acceptLoc.Translate(true);
        //could close this alert
        canBeClosed = true;

        genericLoading.SetActive(false);

        messagePanel.SetActive(true);
        conflictPanel.SetActive(false);
        // The close button is hidden, so a message offers a single button.
        closeButton.SetActive(false);
        waitingImage.SetActive(false);
        infoText.text = message;

        if(!IsShowed) {
            Show();
            IsShowed = true;
        }

        // Any ShowMessage call that arrives after this point is queued until this message is
        // dismissed.
        IsWaiting = false;
    }

    /// <summary>
    /// Fixed, unlocalized text with no buttons and no Escape. IsWaiting is false, so later messages
    /// queue behind this notice.
    /// </summary>
    public void ShowRestartApp() {
        //could not close this alert
        canBeClosed = false;

        genericLoading.SetActive(false);

        messagePanel.SetActive(true);
        conflictPanel.SetActive(false);
        acceptButton.SetActive(false);
        closeButton.SetActive(false);
        waitingImage.SetActive(false);
        infoText.text = "Please, restart the game";

        if(!IsShowed) {
            Show();
            IsShowed = true;
        }

        IsWaiting = false;
    }

    /// <summary>
    /// Unlike ShowMessage, this never queues; it overwrites whatever is on screen. Each callback
    /// replaces the stored one only when it is not null.
    /// </summary>
    public void ShowConfirmationMessage(string message, System.Action acceptCallback = null, System.Action cancelCallback = null) {
        if ( acceptCallback != null ) {
            onAcceptCallback = acceptCallback;
        }

        if ( cancelCallback != null ) {
            onCancelCallback = cancelCallback;
        }

        //could close this alert
        canBeClosed = true;

        genericLoading.SetActive(false);

        messagePanel.SetActive(true);
        conflictPanel.SetActive(false);
        acceptButton.SetActive(true);
        closeButton.SetActive(true);
        waitingImage.SetActive(false);
        infoText.text = message;

        if(!IsShowed) {
            Show();
            IsShowed = true;
        }

        IsWaiting = false;
    }

    /// <summary>
    /// Both FrozenUser arguments are dereferenced, so neither may be null. Progress is shown as the
    /// localized "level" word, a space, then MaxLevel.
    /// </summary>
    public void ShowDataConflict(FrozenUser localData, FrozenUser cloudData, System.Action<bool> callback = null) {
        if ( onDataConflictSolvedCallback == null ) {
            onDataConflictSolvedCallback = callback;
        }

        //could not close this alert
        canBeClosed = false;

        genericLoading.SetActive(false);

        messagePanel.SetActive(false);
        conflictPanel.SetActive(true);

        localCoins.text = localData.Coins.ToString();
        localProgress.text = Singleton<Localization>.Instance.Get("level") + " " + localData.MaxLevel;

        cloudCoins.text = cloudData.Coins.ToString();
        cloudProgress.text = Singleton<Localization>.Instance.Get("level") + " " + cloudData.MaxLevel;

        if ( !IsShowed ) {
            Show();
            IsShowed = true;
        }

        IsWaiting = false;
    }

    /// <summary>
    /// Runs the conflict callback once, with true for local data and false for cloud data, then
    /// clears it. The popover is not hidden here.
    /// </summary>
    public void SelectData(bool local) {
        if ( onDataConflictSolvedCallback != null ) {
            onDataConflictSolvedCallback( local );
            onDataConflictSolvedCallback = null;
        }
    }

    /// <summary>
    /// Buttons call this; Escape calls it with false.
    /// </summary>
    public void Close( bool accept ) {
        if ( accept ) {
            Accept();
        } else {
            Cancel();
        }
    }

    /// <summary>
    /// Does nothing unless the popover is shown. Hide is scheduled through PopoverAction before the
    /// callback runs; afterwards both callbacks are cleared.
    /// </summary>
    public void Accept(System.Action callback = null) {
        if( IsShowed ) {
            if ( callback != null ) {
                onAcceptCallback = callback;
            }

            // work around
            // because we don't have the android back key sound is not playing
            // we need to play the popover back key sound and then close the popup
            UIController.PopoverAction( null, Hide, UISound.CLICK );

            if ( onAcceptCallback != null ) {
                onAcceptCallback();
                onAcceptCallback = null;
                onCancelCallback = null;       // clear up cancel action;
            }
        }
    }

    /// <summary>
    /// Mirrors Accept but uses the cancel callback and the cancel sound. Running the cancel
    /// callback also clears the accept callback.
    /// </summary>
    public void Cancel(System.Action callback = null) {
        if( IsShowed ) {
            if ( callback != null ) {
                onCancelCallback = callback;
            }

            // work around
            // because we don't have the android back key sound is not playing
            // we need to play tha popover back key sound
            UIController.PopoverAction( null, Hide, UISound.CANCEL );

            if ( onCancelCallback != null ) {
                onCancelCallback();
                onCancelCallback = null;
                onAcceptCallback = null;       // clear up accept action;
            }
        }
    }

    public void OnShowCheckTransactionPopUp(System.Action inAppsManagerCallback, string paymentId) {

    }

}
