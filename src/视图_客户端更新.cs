/*
 * Backs a data-bound client-update panel. On show it fills the old and new version strings from
 * local and remote settings and sends a HEAD request for the size of the Android package. 下载安卓版
 * downloads that package into persistent storage while a second coroutine polls progress every 0.1
 * s, then hands the saved file to a Java installer object; 下载苹果版 opens the other download URL
 * instead. The Downloading flag, set by DownloadAsync and cleared by UpdateProgress, stops a
 * second download from starting while one runs.
 */
using Peppermint.DataBinding;

using UnityEngine;

using System;
using System.Collections;
using System.IO;
using UnityEngine.Networking;

public class 视图_客户端更新 : BaseViewModel<视图_客户端更新>
{
    public enum Platform : byte
    {
        安卓,
        苹果
    }

    /// <summary>
    /// Set to 安卓 in OnStart; the size query in OnShowStart uses the Android URL whatever this
    /// holds.
    /// </summary>
    private Platform _currentPlatform;

    public Platform CurrentPlatform
    {
        get { return _currentPlatform; }
        set { this.SetProperty(ref _currentPlatform, value, "CurrentPlatform"); }
    }

    private string _oldVersion;

    public string OldVersion
    {
        get { return _oldVersion; }
        set { this.SetProperty(ref _oldVersion, value, "OldVersion"); }
    }

    private string _newVersion;

    public string NewVersion
    {
        get { return _newVersion; }
        set { this.SetProperty(ref _newVersion, value, "NewVersion"); }
    }

    /// <summary>
    /// FileSize and DownloadedSize are in the units GetMbSize returns.
    /// </summary>
    private float _fileSize;

    public float FileSize
    {
        get { return _fileSize; }
        set { this.SetProperty(ref _fileSize, value, "FileSize"); }
    }

    private float _downloadedSize;

    public float DownloadedSize
    {
        get { return _downloadedSize; }
        set { this.SetProperty(ref _downloadedSize, value, "DownloadedSize"); }
    }

    private bool _downloading;

    public bool Downloading
    {
        get { return _downloading; }
        set { this.SetProperty(ref _downloading, value, "Downloading"); }
    }

    /// <summary>
    /// Holds the last Java installer object created. The using declarations that assign it also
    /// dispose that object when their block ends.
    /// </summary>
    private AndroidJavaObject jo;

    public void 下载安卓版()
    {
        Debug.LogFormat("download url : " + GameManager.Settings.AndroidDownloadUrl);
        // Fixed file name, so each download overwrites the previous file.
        var targetFile = Path.Combine(Application.persistentDataPath, "android.apk");
        StartCoroutine(DownloadAsync(GameManager.Settings.AndroidDownloadUrl, targetFile));
    }

    public void 下载苹果版()
    {
        Debug.LogFormat("open url : " + GameManager.Settings.IOSDownloadUrl);
        Application.OpenURL(GameManager.Settings.IOSDownloadUrl);
    }

    /// <summary>
    /// Copies the package bundled under streaming assets into persistent storage and passes it to
    /// the same installer. The loop polls the request synchronously until it finishes or reports an
    /// error.
    /// </summary>
    void Test1()
    {
        var targetFile     = Path.Combine(Application.persistentDataPath, "android.apk");
        var streamingAsset = Path.Combine(Application.streamingAssetsPath, "android.apk");
        UnityWebRequest uwr = UnityWebRequest.Get(streamingAsset);
        uwr.SendWebRequest();

        while (!uwr.isDone)
        {
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.LogFormat("网络错误1");
                break;
            }
        }

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.LogFormat("网络错误2");
        }
        else
        {
            Debug.LogFormat("成功啦");
            File.WriteAllBytes(targetFile, uwr.downloadHandler.data);
        }

        if (File.Exists(targetFile))
        {
            Debug.LogFormat("找到啦");
        }
        else
        {
            Debug.LogFormat("不好意思没有找到");
        }

        Debug.LogFormat("开始安装");
        using AndroidJavaObject apk = jo = new AndroidJavaObject("com.dalravan.game.pay.ApkActivity");
        jo.Call("Install", targetFile);
    }

    /// <summary>
    /// Reports -1 through the callback on a network or HTTP error. Otherwise it parses
    /// Content-Length, and a missing header reaches Convert.ToInt64 as null, which yields 0.
    /// </summary>
    IEnumerator GetFileSize(string url, Action<long> result)
    {
        UnityWebRequest uwr = UnityWebRequest.Head(url);
        yield return uwr.SendWebRequest();
        string sizeString = uwr.GetResponseHeader("Content-Length");

        if (uwr.isNetworkError || uwr.isHttpError)
        {
            Debug.Log("Error While Getting Length: " + uwr.error);
            result?.Invoke(-1);
        }
        else
        {
            result?.Invoke(Convert.ToInt64(sizeString));
        }
    }

    /// <summary>
    /// Shared by DownloadAsync and UpdateProgress, so it must be assigned before UpdateProgress
    /// starts.
    /// </summary>
    UnityWebRequest _webRequest;

    IEnumerator DownloadAsync(string url, string targetFile)
    {
        if (Downloading)
        {
            yield break;
        }

        Downloading  = true;
        _webRequest  = UnityWebRequest.Get(url);
        // Started before sending; its first step waits 0.1 s, so progress is read only once the
        // request is in flight.
        StartCoroutine(UpdateProgress());
        yield return _webRequest.SendWebRequest();

        if (_webRequest.isNetworkError || _webRequest.isHttpError)
        {
            Debug.LogFormat("网络错误，下载失败");
        }
        else
        {
            Debug.LogFormat("下载完成 {0}", targetFile);
            // downloadHandler.data holds the whole file in memory before it is written.
            File.WriteAllBytes(targetFile, _webRequest.downloadHandler.data);

            using AndroidJavaObject apk = jo = new AndroidJavaObject("com.dalravan.game.pay.ApkActivity");
            jo.Call("Install", targetFile);
        }
    }

    IEnumerator UpdateProgress()
    {
        if (_webRequest == null)
        {
            yield break;
        }

        while (!_webRequest.isDone)
        {
            yield return new WaitForSeconds(0.1f);

            DownloadedSize = GetMbSize((long)_webRequest.downloadedBytes);

            if (_webRequest.isNetworkError || _webRequest.isHttpError)
            {
                Debug.LogFormat("网络错误，下载失败");

                break;
            }
        }

        // Downloading is cleared here rather than in DownloadAsync, both on completion and after
        // an error break.
        Downloading = false;
    }

    public void Show()
    {
        this.View.Show();
    }

    protected override void OnStart()
    {
        CurrentPlatform = Platform.安卓;
    }

    protected override void OnShowStart()
    {
        OldVersion = GameManager.LocalSettings.ToVersionString();
        NewVersion = GameManager.Settings.ToVersionString();
        FileSize   = 0;

        // On error FileSize stays 0, since GetMbSize(-1) returns 0.
        StartCoroutine(GetFileSize(GameManager.Settings.AndroidDownloadUrl, result => { FileSize = GetMbSize(result); }));
    }

    /// <summary>
    /// Converts bytes to units of 1,000,000 with two truncated decimals. 12,345,678 becomes 1234
    /// after the integer division and then 12.34.
    /// </summary>
    private float GetMbSize(long v)
    {
        v /= 10000;
        return ((float)v / 100);
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
    }

    protected override void OnHideFinished()
    {
    }
}
