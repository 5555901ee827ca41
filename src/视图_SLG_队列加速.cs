/*
 * Shows the time left on one formation's march and lets the player end it early. An SLG_队列加速 event
 * supplies the formation id and the remaining seconds, and then shows the view. A coroutine
 * started in OnStart ticks once per second, lowering the shared _remainSecond count and formatting
 * it into RemainTimeSpan. OnFormationUpdated resyncs that count from header info, but only for the
 * formation already being tracked. 元宝加速 sends the end-queue request for the stored id.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using MongoDB.Bson;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class 视图_SLG_队列加速 : BaseViewModel<视图_SLG_队列加速>
{
    private ObjectId formationId;

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_队列加速, OnSLG_队列加速);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_队列加速, OnSLG_队列加速);
    }

    public void OnFormationUpdated(FormationHeaderInfo info)
    {
        // Header updates for other formations are ignored, so the countdown only follows the
        // formation this view was opened for.
        if (formationId != info.FormationId)
        {
            return;
        }

        // Remaining time is total minus elapsed. For example, 60 total and 20 past stores 40;
        // UpdateTimeSpan then decrements right away and shows 39.
        _remainSecond = info.TotalSecond - info.PastSecond;
        UpdateTimeSpan();
    }

    private void UpdateTimeSpan()
    {
        // The count stops at zero and never goes negative. At zero the text is blanked instead of
        // showing a zero time.
        if (_remainSecond > 0)
        {
            _remainSecond--;

            RemainTimeSpan = GameUtils.SecondFormat(_remainSecond);
        }
        else
        {
            RemainTimeSpan = "";
        }
    }

    private void OnSLG_队列加速(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out formationId);
        // The count is replaced by the server value, and UpdateTimeSpan immediately shows one
        // second less than that value.
        GameUtils.TryReadDic(response.Parameters, 2, out _remainSecond);
        UpdateTimeSpan();

        View.Show(true);
    }

    public void 元宝加速()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_队列结束, formationId);
    }

    protected override void OnStart()
    {
        // The countdown loop never ends. It runs in the FixedUpdate segment from OnStart onward,
        // whether or not the view is shown.
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
    }

    protected override void OnShowStart()
    {
        视图_攻城战_SLG.EnableDrag = false;
    }

    protected override void OnShowFinished() { }

    protected override void OnHideStart()
    {
        视图_攻城战_SLG.EnableDrag = true;
    }

    protected override void OnHideFinished() { }

    IEnumerator<float> CountDown()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1);
            UpdateTimeSpan();

        }
    }


    private string _remainTimeSpan;
    private int _remainSecond;

    public string RemainTimeSpan
    {
        get { return _remainTimeSpan; }
        set { this.SetProperty(ref _remainTimeSpan, value); }
    }
}
