/*
 * Shows a timed progress bar when the server starts a task and reports whether it ran to the end.
 * The start event resets state, reads the duration and name, shows the view and starts
 * UpdateProgress. When the countdown ends or StopTask hides the view, OnHideStart halts the
 * coroutine. OnHideFinished then sends success or failure according to _taskFinished.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;




/// <summary>
/// 任务进度条
/// </summary>
public class 视图_任务进度条 : BaseViewModel<视图_任务进度条>
{
    /// <summary>
    /// Set only when the countdown loop exits, and cleared at each start.
    /// </summary>
    bool _taskFinished = false;
    float _remainSecond = 0;
    float _totalSecond = 0;
    string _taskName;
    public string TaskName { get { return _taskName; } set { SetProperty(ref _taskName, value); } }
    float _taskProgress;
    public float TaskProgress { get { return _taskProgress; } set { SetProperty(ref _taskProgress, value); } }

    #region 事件/协议监听
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener((SubEventCode)(int)SubEventCode.任务进度条_开始, 任务进度条_开始);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener((SubEventCode)(int)SubEventCode.任务进度条_开始, 任务进度条_开始);
    }
    private void 任务进度条_开始(EventData response)
    {
        _taskFinished = false;
        // Stops an earlier countdown so two never run at once; if a read below fails, the method
        // returns without showing the view.
        StopAllCoroutines();
        TaskProgress = 0;
        if (!GameUtils.TryReadDic(response.Parameters, 1, out byte second))
        {
            Debug.LogErrorFormat($"任务进度条_开始 second error");
            return;
        }
        if (!GameUtils.TryReadDic(response.Parameters, 2, out string taskName))
        {
            Debug.LogErrorFormat($"任务进度条_开始 taskName error");
            return;
        }
        // The duration is a byte, so it runs from 0 to 255 seconds; 0 skips the loop in
        // UpdateProgress, so the task is marked finished and hidden at once.
        _remainSecond = second;
        _totalSecond = second;
        TaskName = taskName;
        View.Show(true);
        StartCoroutine(UpdateProgress());
    }
    #endregion

    IEnumerator UpdateProgress()
    {
        while(_remainSecond>0)
        {
            yield return new WaitForSeconds(0.03f);
            _remainSecond -= 0.03f;
            // E.g. 3 seconds total with 1.5 remaining gives (3 - 1.5) / 3 = 0.5.
            TaskProgress = (_totalSecond - _remainSecond) / _totalSecond;
        }
        _taskFinished = true;
        View.Hide(true);
    }

    #region UI绑定
    public static Action OnTaskStop;
    public void StopTask()
    {
        OnTaskStop?.Invoke();
        // Hiding before the countdown ends leaves _taskFinished false, so OnHideFinished reports
        // failure.
        View.Hide(false);
    }
    #endregion

    #region View生命周期
    protected override void OnStart()
    {
    }

    protected override void OnShowStart()
    {
       
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
        StopAllCoroutines();
    }

    protected override void OnHideFinished()
    {
        if(_taskFinished)
        {
            Debug.LogFormat($"task finished");
            NetworkFactory.SendOperationEvent(OperationEventCode.任务进度条_成功);
            return;
        }
        Debug.LogFormat($"task terminated");
        NetworkFactory.SendOperationEvent(OperationEventCode.任务进度条_失败);
    }
    #endregion
}
