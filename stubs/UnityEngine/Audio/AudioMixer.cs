// Stand-in of the Unity engine: mixers, whose exposed parameters hold the values set on them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio;

public class AudioMixerGroup : Object { }

public class AudioMixer : Object
{
    private readonly Dictionary<string, float> _parameters = new Dictionary<string, float>();

    public AudioMixerGroup[] Groups { get; set; } = new AudioMixerGroup[0];

    public bool SetFloat(string name, float value)
    {
        _parameters[name] = value;
        return true;
    }

    public bool GetFloat(string name, out float value) => _parameters.TryGetValue(name, out value);

    /// <summary>The groups whose name contains <paramref name="subPath"/>.</summary>
    public AudioMixerGroup[] FindMatchingGroups(string subPath) => Groups.Where(g => g.name.Contains(subPath)).ToArray();
}
