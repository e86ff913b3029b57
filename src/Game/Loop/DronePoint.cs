using System;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using Environment;
using FishNet;
using FishNet.CodeGenerating;
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Serializing.Generated;
using FishNet.Utility.Extension;
using Funly.SkyStudio;
using General;
using General.Interface;
using General.Map;
using General.Player;
using Inventory.Scripts_Drag.Inventory;
using TriInspector;
using UnityEngine;
using DirectionType = General.DirectionType;
using Random = UnityEngine.Random;

namespace Game.Loop
{
    /// <summary>
    /// Inspector groups that hold each team's capture, shield and block particle effects.
    /// </summary>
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

    /// <summary>
    /// A neutral point has only a capture effect.
    /// </summary>
    [System.Serializable]
    public class NeutralParticles
    {
        public ParticleSystem capture;
    }
}
