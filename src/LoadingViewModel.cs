/*
 * Keeps one persistent loading overlay. The first instance registers itself as the
 * "LoadingViewModel" binding source and survives scene loads, while later copies destroy
 * themselves. The static ShowMessage formats the text and shows the view, and Hide hides it and
 * restores the default message. Both do nothing until an instance exists.
 */
using System;
using Doozy.Engine;
using Doozy.Engine.UI;
using Peppermint.DataBinding;
using UnityEngine;

public class LoadingViewModel : BindableMonoBehaviour
{
    public static LoadingViewModel Instance;

    private string _message;
    private bool _hasError;

    public UIView View;

    public string Message
    {
        get => _message;
        set => SetProperty(ref _message, value);
    }

    public bool HasError
    {
        get => _hasError;
        set => SetProperty(ref _hasError, value);
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
            Message = "请稍后";
            BindingHelper.AddSource("LoadingViewModel", this);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public static void ShowMessage(string msg, params object[] arg)
    {
        if (Instance != null)
        {
            Instance.Message = String.Format(msg, arg);
            Instance.View.Show(true);
        }
    }

    public static void Hide()
    {
        if (Instance != null)
        {
            Instance.View.Hide(true);
            Instance.Message = "请稍后";
        }
    }

    /// <summary>
    /// Drops the network connection before reloading scene index 0, so the restarted game starts
    /// from a disconnected peer.
    /// </summary>
    public void RestartGame()
    {
        NetworkFactory.Instance.Disconnect();
        UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(0);
    }
}
