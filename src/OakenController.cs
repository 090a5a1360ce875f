/*
 * Plays a character's voice lines by name. Both public lookups lazily build a shared name-to-clip
 * dictionary from characterVO the first time either is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class OakenController : MonoBehaviour {

    public List<VOEntry> characterVO;
    Dictionary<string, AudioClip> clipsVODictionary;

    /// <summary>
    /// Track the most recent voice line and when it stops, to block immediate repeats.
    /// </summary>
    protected string lastAudioName;
    protected float lastAudioFinishTime;

    public void PlaySound(string soundName) {
        PlaySound(soundName, 1f);
    }

    public void PlaySound(string soundName, float volume) {
        // A repeat of the playing line is ignored, e.g. a 2.5 s clip started at 10 s blocks that
        // name until 12.5 s; other names play at once.
        if (Time.time < lastAudioFinishTime && soundName == lastAudioName) return;
        if (clipsVODictionary == null) {
            clipsVODictionary = new Dictionary<string, AudioClip>();
            for (int i = 0, length = characterVO.Count; i < length; i++) {
                // Entry names must be unique, or Add throws.
                clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
            }
        }
        // Names with no clip are silently ignored.
        if (clipsVODictionary.ContainsKey(soundName)) {
            lastAudioName = soundName;
            lastAudioFinishTime = Time.time + clipsVODictionary[soundName].length;
            SoundManager.Instance.PlayOneShot(clipsVODictionary[soundName], volume, 0f, SoundManager.Instance.audioVO);
        }
    }

    public AudioClip GetAudioClip(string soundName) {
        if (clipsVODictionary == null) {
            clipsVODictionary = new Dictionary<string, AudioClip>();
            for (int i = 0, length = characterVO.Count; i < length; i++) {
                clipsVODictionary.Add(characterVO[i].name, characterVO[i].clip);
            }
        }

        if (clipsVODictionary.ContainsKey(soundName)) {
            return clipsVODictionary[soundName];
        }

        // Unknown names return null.
        return null;
    }
}
