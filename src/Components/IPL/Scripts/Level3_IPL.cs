/*
 * Prepares the level-3 scene, both on first start and whenever the server confirms EnterGame while
 * this scene is active. The IPL coroutine resets hero, MMO and battle state. On its first run
 * only, it instantiates the Addressable UI prefabs labelled for this level into two containers and
 * advances the loading screen as it goes. It then sets Ready, loads the dock node and sends the
 * Level3EnterGame and ReloadProp events. The uiLoaded field makes any later run skip the asset
 * loading.
 */
using System.Collections;
using System.Collections.Generic;
using Components.Battle.Scripts;
using Components.Mmo.Scripts;
using Doozy.Engine;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.SceneManagement;
#pragma warning disable CS0649

namespace Components.IPL.Scripts
{
    public class Level3_IPL : MonoBehaviour
    {
        public static Level3_IPL Instance;
        public Transform DynamicViewContainer;
        public Transform ShrinkCanvas;

        private void OnEnable()
        {
            // Registering in OnEnable and removing in OnDisable keeps the listener tied to this
            // component's active lifetime.
            NetworkFactory.AddResponseListener(OperationCode.EnterGame, OnEnterGame);
        }
        
        private void OnDisable()
        {
            NetworkFactory.RemoveResponseListener(OperationCode.EnterGame, OnEnterGame);
        }

        private void OnEnterGame(OperationResponse response)
        {
            if (response.ReturnCode != (int)ReturnCode.OK)
            {
                Debug.LogFormat("进入游戏失败 : {0}", response.DebugMessage);
                return;
            }

            // Rerunning IPL only makes sense when the level scene is already the active one.
            // Otherwise the scene's own Start will run it.
            if (SceneManager.GetActiveScene().name == GameManager.Settings.LevelSceneName)
            {
                // 如果加载完直接进入游戏, 这里直接调用即可
                StartCoroutine(IPL());
            }
        }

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

        /// <summary>
        /// Ready is false for the whole of each IPL run and becomes true once the UI exists.
        /// </summary>
        public bool Ready;
        private bool uiLoaded = false;

        IEnumerator IPL()
        {
            Ready = false;
            HeroManager.IsFirstLoadFinished = false;

            MmoManager.Instance.MmoViewModelList.Clear();
            MmoManager.Instance.NpcViewModelList.Clear();

            HeroManager.ClientReady = false;
            BattleManager.Instance.StopBattle();

            if (!uiLoaded)
            {
                Debug.LogFormat("开始加载场景资源");
                // Destroy is deferred to the end of the frame, so childCount stays stable while
                // this index loop runs.
                for (int i = 0; i < DynamicViewContainer.childCount; i++)
                {
                    Destroy(DynamicViewContainer.GetChild(i).gameObject);
                }

                LevelLoadingScreen.SetProgress(0);

                //加载界面
                var locationsHandler = Addressables.LoadResourceLocationsAsync(new List<string>()
                {
                    GameManager.Settings.Level3_UI_Label,
                }, Addressables.MergeMode.Intersection, null);
                yield return locationsHandler;
                
                // The main UI takes 0.7 of the loading bar, split evenly over the located prefabs.
                // For example, 7 locations give 0.1 each, and the later 0.1 for the shrink UI
                // brings the total to 0.8.
                float uiProgress = 0.7f / locationsHandler.Result.Count;
                foreach (var location in locationsHandler.Result)
                {
                    var instHandler = Addressables.InstantiateAsync(location, DynamicViewContainer);
                    yield return instHandler;
                    // The instance is activated explicitly after it is created.
                    instHandler.Result.SetActive(true);
                    LevelLoadingScreen.AddProgress(uiProgress);
                }
                // Releases only the handle for the location list. The instantiated objects stay in
                // the container.
                Addressables.Release(locationsHandler);

                var shrinkLocationsHandler = Addressables.LoadResourceLocationsAsync(new List<string>()
                {
                    GameManager.Settings.Level3_Shrink_UI_Label,
                }, Addressables.MergeMode.Intersection, null);
                yield return shrinkLocationsHandler;
                foreach (var location in shrinkLocationsHandler.Result)
                {
                    var instHandler = Addressables.InstantiateAsync(location, ShrinkCanvas);
                    yield return instHandler;
                    instHandler.Result.SetActive(true);
                }
                Addressables.Release(shrinkLocationsHandler);
                LevelLoadingScreen.AddProgress(0.1f);

                uiLoaded = true;
            }
            else
            {
                // On later runs nothing is loaded, so only the loading flag is cleared.
                LevelLoadingScreen.Instance.isLoading = false;
            }

            Ready = true;
            GraphNodeLoader.LoadNode("Dock", "非战斗边栏");

            // The server is told the client has entered only after the UI is ready. A prop reload
            // is requested after that.
            NetworkFactory.SendOperationEvent(OperationEventCode.Level3EnterGame);

            Debug.LogFormat("场景资源加载完毕");
            NetworkFactory.SendOperationEvent(OperationEventCode.ReloadProp);
        }
    }
}
