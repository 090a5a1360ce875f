/*
 * A mortal object that shows a different sprite for each hit count, scores hits from per-category
 * tuning values, and saves and restores its hit state through mementos. Its lives equal the number
 * of state sprites, and both hit handling and restoring pick the sprite by indexing stateSprites
 * with the current hit count.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System.Collections.Generic;

public class MultiStateMortalObject : MortalObject
{

    #region Editor

	public static float floorHeight = 4.9f;
    public Sprite[] stateSprites;

    #endregion

    #region Properties

    public override int GetLives { get { return stateSprites.Length; } }

    #endregion

    #region Methods


    protected override void GetHit()
    {
        if (_spriteRenderer != null)
        {
            // The plain sprite renderer takes precedence, and with neither renderer present the
            // sprite is left unchanged.
            _spriteRenderer.sprite = stateSprites[_hits];
        }
        else if (_spriteMeshRenderer != null)
        {

            _spriteMeshRenderer.sprite = stateSprites[_hits];
        }

    }

    public override int GetScore(int rebounds)
    {
        Dictionary<string, float> scoreDict = ScoreManager.GetDictionaryFromCategory(this.Category);

        int basePoints = 0;
        // Missing keys fall back to these defaults, so an empty dictionary scores exactly the
        // rebound count.
        int firstCombo = 9999;
        float firstIncrement = 1;
        float secondIncrement = 1;

        float temp;
        if(scoreDict.TryGetValue("basePoints", out temp))
        {
            basePoints = (int) temp;
        }
        if (scoreDict.TryGetValue("firstCombo", out temp))
        {
            firstCombo = (int)temp;
        }
        if (scoreDict.TryGetValue("firstIncrement", out temp))
        {
            firstIncrement = temp;
        }
        if (scoreDict.TryGetValue("secondIncrement", out temp))
        {
            secondIncrement = temp;
        }

        float score;

        // The chosen increment multiplies all rebounds, not just those past firstCombo: with
        // basePoints 10, firstCombo 3, firstIncrement 2 and secondIncrement 5, 3 rebounds give 16
        // and 4 give 30, and the cast truncates any fraction.
        if (rebounds <= firstCombo)
        {
            score = basePoints + firstIncrement * rebounds;
        }
        else
        {
            score = basePoints + secondIncrement * rebounds;
        }

        return (int)score;
    }


    #endregion


    # region Memento

    protected override void OnSaveToMemento(Caretaker caretaker)
    {
        // Dead or dying objects record no memento.
        if (IsAlive && !IsDying)
        {
            MortalObjectMemento memento = new MortalObjectMemento();
            memento.illuminated = _illuminated;
            memento.hits = _hits;
            memento.hitSent = _hitSent;
            memento.deathInvoked = _deathInvoked;
            memento.isCovered = IsCovered;

            caretaker.AddMemento(this, memento);
        }
    }

    public override void RestoreFromMemento(Memento memento)
    {
        // Cancels any death in progress before the saved state is reapplied.
        StopDying();

        MortalObjectMemento m = memento as MortalObjectMemento;

        _illuminated = m.illuminated;

        _hits = m.hits;
        _hitSent = m.hitSent;


        if (_spriteRenderer != null)
        {
            if (_illuminated) _spriteRenderer.sprite = illuminated;
            else
            {
                // Hack to avoid unexpected hit count
                if (_hits >= hitsResistance)
                {
                    // Keeps the sprite index below hitsResistance, so a saved 3 with resistance 3
                    // becomes 2.
                    _hits = hitsResistance - 1;
                }

                _spriteRenderer.sprite = stateSprites[_hits];
            }
        }
        else if (_spriteMeshRenderer != null)
        {
            if (_illuminated){

                _spriteMeshRenderer.sprite = illuminated;
            }
            else{
                if (_hits >= hitsResistance)
                {
                    _hits = hitsResistance - 1;
                }
                _spriteMeshRenderer.sprite = stateSprites[_hits];

            }
        }

        _deathInvoked = m.deathInvoked;

        // A cover gained after the snapshot is removed, but a cover lost since then is not
        // recreated here.
        if (!m.isCovered && IsCovered)
        {
            DeleteCover();
        }

        gameObject.SetActive(true);
    }

    #endregion

}
