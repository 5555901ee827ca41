/*
 * Backs a dialog with two commands, created in OnStart. Close hides the view. Submit sends
 * PlayerId and GoldAmount as an Operation_Game_SetGold operation event and then hides the view.
 */
using Peppermint.DataBinding;
using UnityEngine;

// ReSharper disable once CheckNamespace
public class 视图_皇宫挑战输入框 : BaseViewModel<视图_皇宫挑战输入框>
{
    private ICommand _closeCommand;
    public ICommand CloseCommand { get => _closeCommand; set => SetProperty(ref _closeCommand, value); }

    private ICommand _submitCommand;
    public ICommand SubmitCommand { get => _submitCommand; set => SetProperty(ref _submitCommand, value); }
    
    private int _playerId;
    public int PlayerId { get => _playerId; set => SetProperty(ref _playerId, value); }
    
    private int _goldAmount;
    public int GoldAmount { get => _goldAmount; set => SetProperty(ref _goldAmount, value); }
    
    protected override void OnStart()
    {
        // The commands are assigned when the view model starts, and SetProperty lets bound buttons
        // pick them up.
        CloseCommand = new DelegateCommand(OnClickClose);
        SubmitCommand = new DelegateCommand(OnClickSubmit);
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

    static public void Show()
    {
        Instance.View.Show();
    }
    
    void OnClickClose()
    {
        View.Hide();
    }
    
    void OnClickSubmit()
    {
        // A negative id or amount returns early, leaving the dialog open with no event sent. Zero
        // passes the check.
        if (PlayerId < 0 || GoldAmount < 0)
        {
            return;
        }
        // The event arguments go in a fixed order, with the player id first and the gold amount
        // second.
        NetworkFactory.SendOperationEvent(Hope.Common.Code.OperationEventCode.Operation_Game_SetGold, new object[] {PlayerId,GoldAmount});
        View.Hide();
    }
}
