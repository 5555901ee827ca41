/*
 * Drives a two-card monthly card welfare panel from server state. While enabled, it listens for
 * the monthly-card status sub-event. Each time the view starts showing it requests that status,
 * and the reply sets the remaining count, the enabled flag and the today-received flag for both
 * cards. The receive commands bound in OnStart and 购买月卡 only send operation events. The panel's
 * flags change only when a status event arrives.
 */
using System;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Peppermint.DataBinding;

public class 视图_超级月卡 : BaseViewModel<视图_超级月卡>
{
    private bool _card1Enabled;

    public bool Card1Enabled
    {
        get { return _card1Enabled; }
        set
        {
            SetProperty(ref _card1Enabled, value);
        }
    }

    private bool _card2Enabled;

    public bool Card2Enabled
    {
        get { return _card2Enabled; }
        set
        {
            SetProperty(ref _card2Enabled, value);
        }
    }

    private bool _card1TodayReceived;

    public bool Card1TodayReceived
    {
        get { return _card1TodayReceived; }
        set
        {
            SetProperty(ref _card1TodayReceived, value);
        }
    }

    private bool _card2TodayReceived;

    public bool Card2TodayReceived
    {
        get { return _card2TodayReceived; }
        set
        {
            SetProperty(ref _card2TodayReceived, value);
        }
    }

    private int _card1Remain;

    public int Card1Remain
    {
        get { return _card1Remain; }
        set
        {
            SetProperty(ref _card1Remain, value);
        }
    }

    private int _card2Remain;

    public int Card2Remain
    {
        get { return _card2Remain; }
        set
        {
            SetProperty(ref _card2Remain, value);
        }
    }

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.福利_月卡状态, On福利_月卡状态);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.福利_月卡状态, On福利_月卡状态);
    }

    private ICommand _receiveCard1Command;

    public ICommand ReceiveCard1Command
    {
        get { return _receiveCard1Command; }
        set
        {
            SetProperty(ref _receiveCard1Command, value);
        }
    }

    private ICommand _receiveCard2Command;

    public ICommand ReceiveCard2Command
    {
        get { return _receiveCard2Command; }
        set
        {
            SetProperty(ref _receiveCard2Command, value);
        }
    }

    /// <summary>
    /// Binds each receive button to the operation event for its own card.
    /// </summary>
    protected override void OnStart()
    {
        ReceiveCard1Command = new DelegateCommand(OnReceiveCard1Command);
        ReceiveCard2Command = new DelegateCommand(OnReceiveCard2Command);
    }

    private void OnReceiveCard2Command()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.福利_领取月卡奖励二);
    }

    private void OnReceiveCard1Command()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.福利_领取月卡奖励一);
    }

    public void 购买月卡(string sn)
    {
        // Sends the purchase with the given sn and a fixed quantity of 1.
        NetworkFactory.SendOperationEvent(OperationEventCode.购买月卡, sn, 1);
    }


    protected override void OnShowStart()
    {
        // Requesting on every show refreshes the flags each time the panel opens, not only once.
        NetworkFactory.SendOperationEvent(OperationEventCode.福利_月卡状态);
    }


    /// <summary>
    /// Keys 1 and 2 hold each card's remaining count, and keys 3 and 4 hold whether today's reward
    /// was taken. Any positive value counts as true: a remaining count of 0 disables the card and 5
    /// enables it.
    /// </summary>
    private void On福利_月卡状态(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out int Card1TodayRemain);
        GameUtils.TryReadDic(response.Parameters, 2, out int Card2TodayRemain);
        // These locals share the names of properties. The property writes below therefore go
        // through this to reach the properties rather than the locals.
        GameUtils.TryReadDic(response.Parameters, 3, out int Card1TodayReceived);
        GameUtils.TryReadDic(response.Parameters, 4, out int Card2TodayReceived);

        Card1Remain = Card1TodayRemain;
        Card2Remain = Card2TodayRemain;

        if (Card1TodayRemain > 0)
        {
            Card1Enabled = true;
        }
        else
        {
            Card1Enabled = false;
        }

        if (Card2TodayRemain > 0)
        {
            Card2Enabled = true;
        }
        else
        {
            Card2Enabled = false;
        }

        if (Card1TodayReceived > 0)
        {
            this.Card1TodayReceived = true;
        }
        else
        {
            this.Card1TodayReceived = false;
        }

        if (Card2TodayReceived > 0)
        {
            this.Card2TodayReceived = true;
        }
        else
        {
            this.Card2TodayReceived = false;
        }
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
