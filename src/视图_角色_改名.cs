/*
 * Runs a rename dialog for the character shown by 视图_角色. Each show copies that view model's
 * PlayerName into a local editable PlayerName. Submit sends the edited value with the rename
 * operation and hides the dialog at once, while close hides it without sending anything.
 */
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_角色_改名 : BaseViewModel<视图_角色_改名>
{
    private ICommand _closeCommand;
    private ICommand _submitCommand;
    protected override void OnStart()
    {
        CloseCommand = new DelegateCommand(OnClickClose);
        SubmitCommand = new DelegateCommand(OnClickSubmit);
    }

    protected override void OnShowStart()
    {
        // The name is copied on every show, so edits abandoned through close do not carry over to
        // the next opening.
        PlayerName = 视图_角色.Instance.PlayerName;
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

    private void OnClickClose()
    {
        View.Hide(true);
    }

    private void OnClickSubmit()
    {
        NetworkFactory.SendOperationEvent(Hope.Common.Code.OperationEventCode.角色改名, PlayerName);
        View.Hide(true);
    }

    public ICommand CloseCommand
    {
        get { return _closeCommand; }
        set { SetProperty(ref _closeCommand, value); }
    }

    public ICommand SubmitCommand
    {
        get { return _submitCommand; }
        set { SetProperty(ref _submitCommand, value); }
    }

    private string _playerName;
    public string PlayerName
    {
        get { return _playerName; }
        set { SetProperty(ref _playerName, value); }
    }
    public static void Show()
    {
        Instance.View.Show(true);
    }
}
