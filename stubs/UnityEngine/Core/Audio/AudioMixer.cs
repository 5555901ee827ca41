// Stand-in for Unity's UnityEngine.Audio.AudioMixer (engine stand-in): an asset that plays nothing.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
