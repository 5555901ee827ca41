/*
 * Runs the startup sequence of the level-1 scene. Awake applies the stored music setting, and
 * Start checks whether the patch is ready. If it is not, scene 0 is loaded instead. If it is, a
 * coroutine loads the server list, the player list and then the announcement, one after another.
 * It then hides the loading view, waits briefly and fires the Doozy event "Level1 IPL 1" to move
 * the UI on.
 */
using System.Collections;
using Components.Events;
using Doozy.Engine;
using Hope.Common.Protocol;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
#pragma warning disable CS0649

namespace Components.IPL.Scripts
{
    public class Level1_IPL : MonoBehaviour
    {
        public static Level1_IPL Instance;
        public Transform DynamicViewContainer;
        public AudioSource AudioSource;

        void Awake()
        {
            Instance = this;

            // MusicStatus defaults to 1 when it was never saved, so music plays unless a 0 (or any
            // value other than 1) was stored.
            if (PlayerPrefs.GetInt("MusicStatus", 1) == 1)
            {
                AudioSource.mute = false;
            }
            else
            {
                AudioSource.mute = true;
            }
        }

        void Start()
        {
            LoadingViewModel.ShowMessage("请稍后");

            // Without a ready patch the coroutine never starts, and the game returns to build
            // index 0.
            if (视图_更新进度.PatchReady)
            {
                StartCoroutine(IPL());
            }
            else
            {
                Debug.LogFormat("patch not ready, will goto scene0");
                UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0);
            }
        }

        IEnumerator IPL()
        {
            LoadingViewModel.ShowMessage("获取服务器列表");
            // Each yield waits for the previous load to finish, so the servers are loaded before
            // the player list.
            yield return 视图_服务器列表.Instance.LoadServers();
            yield return 视图_服务器列表.Instance.LoadMyPlayers();
            LoadingViewModel.ShowMessage("获取用户状态");

            LoadingViewModel.ShowMessage("获取公告");
            yield return LoadAnnouncement();

            LoadingViewModel.Hide();
            // The short wait comes after Hide and before the event is sent that advances the UI.
            yield return new WaitForSeconds(0.1f);
            GameEventMessage.SendEvent("Level1 IPL 1");
        }

        IEnumerator LoadAnnouncement()
        {
            UnityWebRequest webRequest = UnityWebRequest.Get(GameManager.Settings.ApiServer + "/announcement");

            yield return webRequest.SendWebRequest();
            // When the request fails, 视图_公告.Announcement keeps its previous value and the sequence
            // continues without an error.
            if (!(webRequest.isHttpError || webRequest.isNetworkError))
            {
                视图_公告.Announcement = JsonConvert.DeserializeObject<AnnouncementObject>(webRequest.downloadHandler.text);
            }
        }
    }
}
