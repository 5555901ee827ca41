// Stand-in for Unity's UnityEngine.Audio.AudioMixer (engine stand-in): an asset that plays nothing.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Parameters = new Dictionary<string, float>();

        // Sets an exposed parameter such as a group's volume in decibels.
        public bool SetFloat(string name, float value)
        {
            m_Parameters[name] = value;
            return true;
        }
    }
}
