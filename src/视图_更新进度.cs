/*
 * Runs the startup patch flow as one coroutine started when the view is shown. It checks that a
 * remote text file holds a marker, then initializes Addressables and applies any newer catalogs.
 * It loads GameSettings and can divert to 视图_客户端更新 when the app or client version is older. It
 * downloads each label that still needs bytes while Update turns the live download handle into
 * progress fields. It then unpacks the password-protected config zip into MetaFactory, loads the
 * avatar sprite set and opens the home scene. CustomExceptionHandler reports Addressables failures
 * only through HasError, which the coroutine checks after each stage.
 */
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement;
using UnityEngine.SceneManagement;


public class 视图_更新进度 : BaseViewModel<视图_更新进度>
{


    /// <summary>
    /// One entry per Addressables label that still has bytes to fetch; checkUpdate fills only Label
    /// and Assets.
    /// </summary>
    public class DownloadItem
    {
        public string Label;
        public long DownloadedSize;
        public float Percent;
        public IList<IResourceLocation> Assets;
    }

    public LocalGameSettings LocalGameSettings;

    private float _progress;
    public float Progress
    {
        get { return _progress; }
        set { SetProperty(ref _progress, value, "Progress"); }
    }


    private string _progressText;
    public string ProgressText
    {
        get { return _progressText; }
        set { SetProperty(ref _progressText, value, "ProgressText"); }
    }


    private long _totalDownloadSize;
    public long TotalDownloadSize
    {
        get { return _totalDownloadSize; }
        set { SetProperty(ref _totalDownloadSize, value, "TotalDownloadSize"); }
    }

    private long _totalDownloadedSize;
    public long TotalDownloadedSize
    {
        get { return _totalDownloadedSize; }
        set { SetProperty(ref _totalDownloadedSize, value, "TotalDownloadedSize"); }
    }


    private float _remainSize;
    public float RemainSize
    {
        get { return _remainSize; }
        set { SetProperty(ref _remainSize, value, "RemainSize"); }
    }


    private bool _isUpdating;
    public bool IsUpdating 
    {
        get { return _isUpdating; }
        set { SetProperty(ref _isUpdating, value, "IsUpdating"); }
    }


    private int _totalPackageCount;
    public int TotalPackageCount
    {
        get { return _totalPackageCount; }
        set { SetProperty(ref _totalPackageCount, value, "TotalPackageCount"); }
    }

    private int _finishedPackageCount;
    public int FinishedPackageCount
    {
        get { return _finishedPackageCount; }
        set { SetProperty(ref _finishedPackageCount, value, "FinishedPackageCount"); }
    }


    /// <summary>
    /// Rebuilt on every checkUpdate run and holds only labels whose download size was above zero.
    /// </summary>
    List<DownloadItem> DownloadItems;

    /// <summary>
    /// Non-null only while a label's download handle is live; Update reads _downloadHandle just in
    /// that window.
    /// </summary>
    DownloadItem CurrentDownloadItem;

    /// <summary>
    /// Static, so the handle outlives view instances; checkUpdate releases a still-valid handle
    /// before loading again.
    /// </summary>
    static AsyncOperationHandle<Peppermint.DataBinding.SpriteSet> avatarHandler;

    bool _hasError;
    public bool HasError
    {
        get { return _hasError; }
        set { SetProperty(ref _hasError, value, "HasError"); }
    }

    /// <summary>
    /// Installed as ResourceManager.ExceptionHandler, so Addressables exceptions arrive here rather
    /// than as failed awaits; the coroutine learns of them only by polling HasError.
    /// </summary>
    private void CustomExceptionHandler(AsyncOperationHandle handle, System.Exception exception)
    {
        HasError = true;

        // An InvalidKeyException still sets HasError but is neither logged nor shown, and the
        // update state is left as it is.
        if (exception.GetType() == typeof(InvalidKeyException))
        { 
            return; 
        }

        Addressables.LogException(handle, exception);

        // Any other exception stops the progress display and flags the shared loading view as
        // failed.
        IsUpdating = false;
        LoadingViewModel.Instance.HasError = true;

        LoadingViewModel.ShowMessage("更新出错了");
        

    }

    void PushMessage(string message, params object[] arg)
    {
        string msg = string.Format(message, arg);
    }

    #region 开始


    /// <summary>
    /// Drops the network connection first, then reloads the scene at build index 0 to restart from
    /// the beginning.
    /// </summary>
    public void RestartGame()
    {
        NetworkFactory.Instance.Disconnect();
        SceneManager.LoadSceneAsync(0);
    }

    protected override void OnStart()
    {

    }

    public static bool PatchReady = false;


    /// <summary>
    /// Clears the error flags and PatchReady so a repeated show starts clean before the coroutine
    /// reads them.
    /// </summary>
    protected override void OnShowStart()
    {
        LoadingViewModel.Instance.HasError = false;
        HasError = false;
        PatchReady = false;

        LoadingViewModel.ShowMessage("正在检查更新");
        Progress = 0;
        IsUpdating = false;
        this.StartCoroutine(checkUpdate());

        // StartCoroutine runs checkUpdate only up to its first yield, the web request, so this
        // handler is in place before any Addressables call.
        ResourceManager.ExceptionHandler = CustomExceptionHandler;

    }
    #endregion


    #region 结束

    protected override void OnShowFinished()
    {

    }

    protected override void OnHideStart()
    {

    }

    protected override void OnHideFinished()
    {

    }
    #endregion

    /// <summary>
    /// Bytes already credited to TotalDownloadedSize for the current label; Update adds only the
    /// growth beyond this value.
    /// </summary>
    long lastLabelDownloadSize = 0;

    AsyncOperationHandle _downloadHandle;

    /// <summary>
    /// Instance field that is never cleared, so it keeps decoded entries from earlier runs on the
    /// same object.
    /// </summary>
    Dictionary<string, System.IO.MemoryStream> excelDic = new Dictionary<string, System.IO.MemoryStream>();

    System.Collections.IEnumerator checkUpdate()
    {
        #region 判断是否能连接上服务器

        // Only transport failures are caught here; an HTTP error response still reaches the marker
        // check below.
        using (UnityWebRequest webRequest = UnityWebRequest.Get("https://patcher.example/dev/update.txt"))
        {
            yield return webRequest.SendWebRequest();

            if (webRequest.isNetworkError)
            {
                PushMessage("检查更新失败.");
                yield break;
            }
            
            var txt = webRequest.downloadHandler;

            // The body must contain the fixed marker, compared ignoring case; otherwise the flow
            // stops before Addressables is touched.
            if (txt.text.IndexOf("123456", System.StringComparison.OrdinalIgnoreCase) == -1)
            {
                PushMessage("检查更新失败,请稍后再试." + txt.text);
                yield break;
            }
        }

        #endregion

        PushMessage("成功建立连接");

        #region 初始化Addressable System，这一步将会加载catalog

        var locatorHandler = Addressables.InitializeAsync();

        yield return locatorHandler;

        // Initialization failures surface only through CustomExceptionHandler, which sets
        // HasError.
        if (HasError == true)
        {
            PushMessage("初始化失败");
            yield break;
        }

        #endregion

        PushMessage("初始化成功");

        #region 检查Catalog更新

        // 检查更新目录(如果目录有更新，AssetBundle可能也会更新，但此方法不检查AssetBundle是否更新，而是在下载时实际检查)
        var catalogUpdateHandler = Addressables.CheckForCatalogUpdates(false);
        yield return catalogUpdateHandler;

        // Catalogs are replaced only when the check succeeded and listed at least one; bundles
        // themselves are checked later, at download time.
        if (catalogUpdateHandler.Status == AsyncOperationStatus.Succeeded)
        {
            List<string> catalogs = catalogUpdateHandler.Result;
            if (catalogs != null && catalogs.Count > 0)
            {
                var updateHandler = Addressables.UpdateCatalogs(catalogs, false);
                yield return updateHandler;
            }
        }

        if (HasError == true)
        {
            PushMessage("检查更新失败");

            yield break;
        }

        #endregion

        #region 载入新的ResourceLocations

        // The check was started with auto-release off, so its handle has to be released by hand.
        Addressables.Release(catalogUpdateHandler);
        #endregion


        #region 加载游戏配置



        yield return LoadGameSetting();

        // Settings now holds the downloaded GameSettings, while LocalSettings comes from the
        // serialized field on this component.
        GameManager.LocalSettings = LocalGameSettings;



        if (HasError == true)
        {
            PushMessage("加载config失败");
            yield break;
        }
        #endregion

        #region 检查程序版本号


        // Only the 官方版 publish type is version-gated. For example, a remote AppVersion of 3
        // against a local 2 opens 视图_客户端更新 and ends the flow.
        if (GameManager.LocalSettings.发布类型 == LocalGameSettings.PublishType.官方版)
        {
            // 检查!!
            if (GameManager.Settings.AppVersion > GameManager.LocalSettings.AppVersion || GameManager.Settings.ClientVersion > GameManager.LocalSettings.ClientVersion)
            {
                BaseViewModel<视图_客户端更新>.Instance.Show();
                yield break;
            }
        }

        #endregion

        PushMessage("加载配置文件成功,共包含{0}个更新包", GameManager.Settings.AddressableLabels.Count);




        DownloadItems = new List<DownloadItem>();

        var totalLocations = new List<IResourceLocation>();

        // 下载所有的更新包
        foreach (string label in GameManager.Settings.AddressableLabels)
        {
            // 获取资源列表
            var locationList = new List<string>() { label };

            // Intersection over a single label returns every location carrying that label.
            var locationsHandler = Addressables.LoadResourceLocationsAsync(locationList, Addressables.MergeMode.Intersection);

            yield return locationsHandler;

            IList<IResourceLocation> _locations = locationsHandler.Result;

            if (HasError == true)
            {
                PushMessage("获取资源列表失败:{0}", label);
                yield break;
            }

            // 计算大小

            var sizeHandle = Addressables.GetDownloadSizeAsync(_locations);
            yield return sizeHandle;

            long updateSize = sizeHandle.Result;

            Addressables.Release(sizeHandle);

            PushMessage("总计需要下载量为:{0}", updateSize);

            if (HasError == true)
            {
                PushMessage("计算资源下载量出错:{0}", label);
                yield break;
            }

            // Labels whose bytes are all cached are skipped, so later progress counts only real
            // downloads.
            if (updateSize > 0L)
            {
                DownloadItems.Add(new DownloadItem() { Label = label, Assets = _locations });
                totalLocations.AddRange(_locations);

                PushMessage("{0}包含{1}个资源,下载量={2}", label, _locations.Count, updateSize);
            }
            else
            {
                PushMessage("{0}包含{1}个资源,不需要更新", label, _locations.Count);
            }

            Addressables.Release(locationsHandler);
        }


        // IsUpdating and the package counters are set only when something needs downloading.
        if (DownloadItems.Count > 0)
        {
            LoadingViewModel.ShowMessage("正在下载更新");
            IsUpdating = true;
            TotalPackageCount = DownloadItems.Count;
            FinishedPackageCount = 0;
        }

        // One size query over all pending locations gives the denominator Update uses for
        // Progress.
        AsyncOperationHandle<long> totalSizeHandle = Addressables.GetDownloadSizeAsync(totalLocations);

        yield return totalSizeHandle;

        TotalDownloadSize = totalSizeHandle.Result;
        RemainSize = TotalDownloadedSize;

        Addressables.Release(totalSizeHandle);

        PushMessage("总计需要下载量为:{0}", TotalDownloadSize);

        foreach (DownloadItem item in DownloadItems)
        {
            IsUpdating = true;

            CurrentDownloadItem = item;

            PushMessage("开始下载:{0}", item.Label);

            // Reset for each label because every new handle reports DownloadedBytes from zero.
            lastLabelDownloadSize = 0L;

            _downloadHandle = Addressables.DownloadDependenciesAsync(item.Assets);

            yield return _downloadHandle;

            // A failed label is reported but the loop still moves on and counts it as finished.
            if (HasError == true)
            {
                PushMessage("下载出错:{0}", item.Label);
            }

            FinishedPackageCount++;
            PushMessage("成功下载:{0},{1}/{2}", item.Label, _downloadHandle.GetDownloadStatus().DownloadedBytes, _downloadHandle.GetDownloadStatus().TotalBytes);

            CurrentDownloadItem = null;
            Addressables.Release(_downloadHandle);

        }

        CurrentDownloadItem = null;
        IsUpdating = false;

        #region 加载Excel配置

        // Excel
        LoadingViewModel.ShowMessage("加载游戏配置");
        // Config data ships as one zip TextAsset; a failed or empty load releases the handle and
        // ends the flow.
        AsyncOperationHandle<TextAsset> excelHandler = Addressables.LoadAssetAsync<TextAsset>(GameManager.Settings.ExcelZipName);

        yield return excelHandler;

        if (excelHandler.Status != AsyncOperationStatus.Succeeded || excelHandler.Result == null)
        {
            PushMessage("加载游戏配置失败");
            LoadingViewModel.ShowMessage("加载游戏配置失败");
            Addressables.Release(excelHandler);
            yield break;
        }


        #region 解压数据

        // 3. 解压数据
        ICSharpCode.SharpZipLib.Zip.ZipInputStream zipStream = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(new System.IO.MemoryStream(excelHandler.Result.bytes));
        // The archive is encrypted with GameManager.ConfigKey and can't be read without it.
        zipStream.Password = GameManager.ConfigKey;
        ICSharpCode.SharpZipLib.Zip.ZipEntry entry = null;

        while ((entry = zipStream.GetNextEntry()) != null)
        {
            // Entries whose name contains "meta", ignoring case, are skipped.
            if (entry.Name.IndexOf("meta", System.StringComparison.OrdinalIgnoreCase) == -1)
            {
                // The stored key is the entry name without ".bytes", so "Item.bytes" becomes
                // "Item".
                var name = entry.Name.Replace(".bytes", "");

                System.IO.MemoryStream outStream = new System.IO.MemoryStream();
                byte[] data = new byte[2048];
                // Read returns 0 at the end of the current entry, which ends this copy loop.
                while (true)
                {
                    //2.2 读取
                    int size = zipStream.Read(data, 0, data.Length);
                    if (size > 0)
                    {
                        //写入
                        outStream.Write(data, 0, size);
                    }
                    else
                    {
                        break;
                    }
                }
                // Dictionary.Add throws on a key that is already present, so names must be unique
                // once the extension is stripped.
                excelDic.Add(name, outStream);
            }

        }

        //20210305 开始进行优先级排序
        foreach (var name in GameManager.Settings.ExcelList)
        {
            // Tables are loaded in the order of ExcelList; names missing from the zip are skipped,
            // and zip entries not listed are never loaded.
            if (excelDic.TryGetValue(name, out var stream))
            {
                Hope.Common.Meta.MetaFactory.LoadStream(name, stream, null);
            }
        }

        #endregion


        Addressables.Release(excelHandler);

        //avatar

        if (avatarHandler.IsValid())
            Addressables.Release(avatarHandler);


        // The sprite set is loaded before the home scene so IconConverter can resolve avatars from
        // the start.
        avatarHandler = Addressables.LoadAssetAsync<Peppermint.DataBinding.SpriteSet>("avatar");

        yield return avatarHandler;

        IconConverter.SetSpriteSet(avatarHandler.Result);

        #endregion

        if (_hasError == true)
        {
            PushMessage("预加载图片资源失败");
            yield break;
        }

        LoadingViewModel.ShowMessage("更新完毕,游戏马上开始,请稍后");

        Debug.LogFormat("共预加载了{0}个图片", IconConverter.SpriteSet.spriteList.Count);
        Debug.LogFormat("更新完毕,准备加载 " + GameManager.Settings.HomeSceneName);
        // PatchReady becomes true only after every stage above has finished; the one-second wait
        // holds the final message on screen before the scene load.
        PatchReady = true;
        yield return new WaitForSeconds(1);
        Addressables.LoadSceneAsync(GameManager.Settings.HomeSceneName);
    }



    /// <summary>
    /// Progress is built from deltas, not totals: if the last reading was 300 bytes and the handle
    /// now reports 800, TotalDownloadedSize grows by 500.
    /// </summary>
    void Update()
    {
        if (CurrentDownloadItem != null)
        {
            var downloadStatus = _downloadHandle.GetDownloadStatus();

            long currentLabelDownloadSize = downloadStatus.DownloadedBytes;

            TotalDownloadedSize += (currentLabelDownloadSize - lastLabelDownloadSize);

            lastLabelDownloadSize = currentLabelDownloadSize;

            Progress = (float)TotalDownloadedSize / TotalDownloadSize;

            ProgressText = (TotalDownloadedSize) + "/" + TotalDownloadSize + "(" + ((int)(Progress * 100)) + "%)";

            // Remaining bytes in megabytes, cut to two decimals: 5,500,000 bytes is 5.2452 MB,
            // times 100 gives 524, so the result is 5.24.
            RemainSize = ((int)((TotalDownloadSize - TotalDownloadedSize) / 1024f / 1024f * 100)) / 100.0f;


            if (_downloadHandle.PercentComplete >= 100f)
            {
                Addressables.Release(_downloadHandle);
                CurrentDownloadItem = null;
            }
        }
    }

    static AsyncOperationHandle<GameSettings> settingHandler;
    static AsyncOperationHandle<LocalGameSettings> localSettingHandler;

    /// <summary>
    /// A still-valid static handle from an earlier run is released before GameSettings is loaded
    /// again, so only one copy stays held.
    /// </summary>
    System.Collections.IEnumerator LoadGameSetting()
    {
        if (settingHandler.IsValid())
            Addressables.Release(settingHandler);

        settingHandler = Addressables.LoadAssetAsync<GameSettings>("GameSettings");

        yield return settingHandler;

        GameManager.Settings = settingHandler.Result;
    }

    System.Collections.IEnumerator LoadLocalGameSetting()
    {
        if (localSettingHandler.IsValid())
            Addressables.Release(localSettingHandler);

        localSettingHandler = Addressables.LoadAssetAsync<LocalGameSettings>("LocalGameSettings");

        yield return localSettingHandler;

        GameManager.LocalSettings = localSettingHandler.Result;
    }
}
