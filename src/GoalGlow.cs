/*
 * Switches emission on or off for the particle systems on this object and its children. The list
 * is gathered once, on first access to Particles.
 */
using System.Collections.Generic;
using UnityEngine;

public class GoalGlow : MonoBehaviour {
    private List<ParticleSystem> _particleSystems;
    public List<ParticleSystem> Particles {
        get {
            if (_particleSystems == null) {
                _particleSystems = new List<ParticleSystem>();
                _particleSystems.Add(GetComponent<ParticleSystem>());
                _particleSystems.AddRange(GetComponentsInChildren<ParticleSystem>());
            }
            return _particleSystems;
        }
    }

    /// <summary>
    /// EmissionModule is a struct handle, so setting enabled through this copy still changes the
    /// system.
    /// </summary>
    private ParticleSystem.EmissionModule _emissionModule;
    public void StartGlow() {
        for (int i = 0; i < Particles.Count; i++) {
            _emissionModule = Particles[i].emission;
            _emissionModule.enabled = true;
            // Restarting from time 0 makes the glow begin afresh each time it starts.
            Particles[i].time = 0;
        }
    }

    public void StopGlow() {
        for (int i = 0; i < Particles.Count; i++) {
            _emissionModule = Particles[i].emission;
            _emissionModule.enabled = false;
        }
    }
}
