// Stand-in for the Unity engine: Animator (parameter store, speed, layers) and RuntimeAnimatorController; no clips play.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank controller: only a name. Stand-in: it has a public constructor so the example can make one.</summary>
    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController(string name) { this.name = name; }
    }

    /// <summary>
    /// Keeps the parameters the scripts set (bool, float, int, trigger) so they can be read back. There are no
    /// states or clips: animation events are fired by the harness with SendMessage. A trigger stays set (nothing
    /// consumes it); GetBool also reports a set trigger, as Unity does.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] float m_Speed = 1f;
        [NonSerialized] Dictionary<string, bool> bools;
        [NonSerialized] Dictionary<string, float> floats;
        [NonSerialized] Dictionary<string, int> ints;
        [NonSerialized] HashSet<string> triggers;
        [NonSerialized] List<string> layerNames;
        [NonSerialized] Dictionary<int, float> layerWeights;

        Dictionary<string, bool> Bools => bools ?? (bools = new Dictionary<string, bool>());
        Dictionary<string, float> Floats => floats ?? (floats = new Dictionary<string, float>());
        Dictionary<string, int> Ints => ints ?? (ints = new Dictionary<string, int>());
        HashSet<string> Triggers => triggers ?? (triggers = new HashSet<string>());

        /// <summary>Changing to another controller resets the parameters, as a new controller brings its own defaults.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                if (ReferenceEquals(m_Controller, value)) return;
                m_Controller = value;
                bools = null; floats = null; ints = null; triggers = null;
            }
        }

        public float speed { get => m_Speed; set => m_Speed = value; }

        public void SetBool(string name, bool value) => Bools[name] = value;
        public bool GetBool(string name) => Bools.TryGetValue(name, out var v) ? v : Triggers.Contains(name);
        public void SetFloat(string name, float value) => Floats[name] = value;
        public void SetInteger(string name, int value) => Ints[name] = value;
        public void SetTrigger(string name) => Triggers.Add(name);

        /// <summary>"Base Layer" is 0; any other name gets the next index on first use (stable for this Animator).</summary>
        public int GetLayerIndex(string layerName)
        {
            if (layerNames == null) layerNames = new List<string> { "Base Layer" };
            int i = layerNames.IndexOf(layerName);
            if (i >= 0) return i;
            layerNames.Add(layerName);
            return layerNames.Count - 1;
        }

        /// <summary>The base layer's weight is always 1; other layers start at 0.</summary>
        public void SetLayerWeight(int layerIndex, float weight)
        {
            if (layerIndex <= 0) return;
            if (layerWeights == null) layerWeights = new Dictionary<int, float>();
            layerWeights[layerIndex] = weight;
        }
    }
}
