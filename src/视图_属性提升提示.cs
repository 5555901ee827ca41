/*
 * Queues attribute-change messages and releases them to the bound ItemViewModel list one at a
 * time. ShowMessage formats the change between an old and a new value and enqueues it on the
 * singleton instance. A MEC coroutine started in Awake dequeues one message every 0.3 seconds,
 * adds it to the list and shows the view. Items leave the list through the static Remove.
 */
using System.Collections.Generic;
using MEC;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_属性提升提示 : BaseViewModel<视图_属性提升提示>
{
    public ObservableList<MessageViewModel> ItemViewModel { get; set; } = new ObservableList<MessageViewModel>();

    private Queue<MessageViewModel> _messageQueue = new Queue<MessageViewModel>();

    protected override void Awake()
    {
        base.Awake();
        Debug.LogFormat("视图_属性提升提示 awake");
        Timing.RunCoroutine(CheckQueue(), Segment.FixedUpdate);
    }

    public static void Remove(MessageViewModel vm)
    {
        Instance.ItemViewModel.Remove(vm);
    }

    /// <summary>
    /// No message is queued when oldValue is zero or the value did not change. Percentage changes
    /// are divided by 100: old 150 and new 275 give "+1.25%", and a drop of 50 gives "-0.5%". Plain
    /// values get an explicit sign only when positive, since negatives already carry one.
    /// </summary>
    public static void ShowMessage(string title, int oldValue, int newValue, bool percentage = false)
    {
        var chVal = newValue - oldValue;
        if (oldValue == 0)
        {
            return;
        }

        if (chVal == 0)
        {
            return;
        }

        var chStr = "";
        if (percentage)
        {
            if (chVal >= 0)
            {
                chStr = "+" + (chVal / (float) 100) + "%";
            }
            else
            {
                chStr = (chVal / (float) 100) + "%";
            }
        }
        else
        {
            if (chVal >= 0)
            {
                chStr = "+" + chVal;
            }
            else
            {
                chStr = chVal.ToString();
            }
        }

        var message = new MessageViewModel(title, chStr);
        Instance._messageQueue.Enqueue(message);
    }

    protected override void OnStart()
    {
    }

    /// <summary>
    /// Runs without end on the FixedUpdate segment. At most one message moves per 0.3-second wait,
    /// so a burst is spread out over time.
    /// </summary>
    private IEnumerator<float> CheckQueue()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(0.3f);
            if (_messageQueue.Count > 0)
            {
                var message = _messageQueue.Dequeue();
                ItemViewModel.Add(message);
                Instance.View.Show(true);
            }
        }
    }

    protected override void OnShowStart()
    {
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

    public class MessageViewModel : BindableObject
    {
        public string TitleString { get; }

        public string ValueString { get; }

        public MessageViewModel(string titleString, string valueString)
        {
            this.TitleString = titleString;
            this.ValueString = valueString;
        }
    }
}
