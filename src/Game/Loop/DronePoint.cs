/*
 * Serializable holders that group each team's particle systems for the inspector. Blue and red
 * have capture, shield and block effects, and neutral has only capture.
 */
using System;
using General;
using General.Interface;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game.Loop
{
    [System.Serializable]
    public class BlueParticles
    {
        public ParticleSystem capture;
        public ParticleSystem shield;
        public ParticleSystem block;
    }
    
    [System.Serializable]
    public class RedParticles
    {
        public ParticleSystem capture;
        public ParticleSystem shield;
        public ParticleSystem block;
    }

    [System.Serializable]
    public class NeutralParticles
    {
        public ParticleSystem capture;
    }
}
