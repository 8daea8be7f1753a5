using UnityEngine;

namespace Bihar
{
    /// <summary>
    /// Requests an environment lighting update once on start, so the ambient
    /// probe and reflections are re-evaluated for the loaded scene.
    /// </summary>
    public class EnvironmentBoot : MonoBehaviour
    {
        void Start() => DynamicGI.UpdateEnvironment();
    }
}
