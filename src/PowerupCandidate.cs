/*
 * Marks a spot where a booster can appear, with an on/off switch and a weight for each booster
 * type. It keeps the object it spawned and whether it has already been picked. CanBeCreated
 * refuses the spot while its booster is active or while another collider on the special-shots mask
 * overlaps it. When the "ObjectDestroyed" message names its spawned object, it drops the link and
 * broadcasts "BoosterCandidateAvailable". Memento save and restore cover only the chosen flag and
 * whether a spawned object exists.
 */
using UnityEngine;
using UnityEngine.Events;

 public class PowerupCandidate : Candidate
 {
    [HideInInspector]
    public bool alreadyChosen = false;
    /// <summary>
    /// Holds at most one helper object; AddDummyCollider destroys the previous one before taking a
    /// new one.
    /// </summary>
    protected GameObject dummyCollider = null;

    public bool doubleBall = true;
    [Range(1, 1000)]
    public int doubleBallWeight = 1;

    public bool shockWaveBall = true;
    [Range(1, 1000)]
    public int shockWaveBallWeight = 1;

    public bool growingBall = true;
    [Range(1, 1000)]
    public int growingBallWeight = 1;

    public bool fireBall = true;
    [Range(1, 1000)]
    public int fireBallWeight = 1;

    public bool scoreMultBall = true;
    [Range(1, 1000)]
    public int scoreMultBallWeight = 1;

    public bool IsUsed
    {
        // Casts the spawned object to BoosterObject, so it is true only when a booster exists and
        // reports itself active.
        get { return instantiatedCandidate != null && ((BoosterObject)instantiatedCandidate).IsActive; }
    }

    public bool CanBeCreated
    {
        get 
        {
            bool candidatesNearby = false;
            // A zero direction and zero distance make this a plain overlap test: a 0.2 radius
            // circle at the candidate's own position.
            RaycastHit2D[] hits = Physics2D.CircleCastAll(transform.position, 0.2f, Vector2.zero, 0, GameController.instance.specialShotsManager.tileToBooster.canBeCreatedMask);
            
            foreach (var hit in hits)
            {
                // The candidate's own collider can appear in the hits, so only other transforms
                // count as nearby candidates.
                if (hit.transform != transform)
                {
                    candidatesNearby = true;
                    break;
                }
            }

            return !IsUsed && !candidatesNearby; 
        }
    }

    protected override void Start()
    {
        Messenger.AddListener<MortalObject>("ObjectDestroyed", OnObjectDestroyed);
    }

    void Reset()
    {
        doubleBall = true;
        doubleBallWeight = 1;
        shockWaveBall = true;
        shockWaveBallWeight = 1;
        growingBall = true;
        growingBallWeight = 1;
        fireBall = true;
        fireBallWeight = 1;
        scoreMultBall = true;
        scoreMultBallWeight = 1;
    }

    void OnObjectDestroyed(MortalObject objectDestroyed)
    {
        // Other objects' destruction is ignored; only the loss of this candidate's own booster
        // frees the spot and announces it.
        if (objectDestroyed == instantiatedCandidate)
        {
            instantiatedCandidate = null;
            alreadyChosen = false;
            Messenger.Broadcast("BoosterCandidateAvailable");
        }
    }

    public void AddDummyCollider(GameObject newDummyCollider)
    {
        DestroyDummyCollider();
        dummyCollider = newDummyCollider;
    }

    public void DestroyDummyCollider()
    {
        if (dummyCollider != null)
        {
            Destroy(dummyCollider);
            dummyCollider = null;
        }
    }

    #region Memorizer methods
    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Inactive candidates record nothing, so a later restore gets no memento for them.
        if (gameObject.activeSelf)
        {
            PowerupCandidateMemento memento = new PowerupCandidateMemento();
            memento.instantiatedCandidate = instantiatedCandidate;
            memento.alreadyChosen = alreadyChosen;
            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        PowerupCandidateMemento memn = (PowerupCandidateMemento)memento;

        // Restore can only remove a booster that did not exist at save time. It never re-creates
        // one, and it leaves a saved non-null reference unassigned.
        if (instantiatedCandidate != null && memn.instantiatedCandidate == null)
        {
            Destroy(instantiatedCandidate.gameObject);
            instantiatedCandidate = null;
        }

        alreadyChosen = memn.alreadyChosen;
    }
    #endregion
}
