/*
 * Bootstraps the level-2 scene. When the patch is not ready it loads scene 0. Otherwise it runs a
 * coroutine that only waits 0.1 seconds and does nothing further.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
#pragma warning disable CS0649

namespace Components.IPL.Scripts
{
    public class Level2_IPL : MonoBehaviour
    {
        public static Level2_IPL Instance;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            if (视图_更新进度.PatchReady)
            {
                StartCoroutine(IPL());
            }
            else
            {
                Debug.LogFormat("patch not ready, will goto scene0");
                SceneManager.LoadSceneAsync(0);
            }
        }

        System.Collections.IEnumerator IPL()
        {
            yield return new WaitForSeconds(0.1f);
        }
    }
}
