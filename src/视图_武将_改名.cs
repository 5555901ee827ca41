/*
 * Backs a rename dialog. Commands are created once in OnStart, and PlayerName is prefilled from
 * UiState.SelectedAnimal each time the view starts showing. Submitting sends a RenameAnimal
 * operation carrying the selected animal's Id and the current PlayerName, then hides the view.
 */
using Assets.Scripts;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Peppermint.DataBinding;

public class 视图_武将_改名 : BaseViewModel<视图_武将_改名>
{
    private ICommand _closeCommand;
    private ICommand _submitCommand;
    private string _playerName;

    protected override void OnStart()
    {
        CloseCommand = new DelegateCommand(OnClickClose);
        SubmitCommand = new DelegateCommand(OnClickSubmit);
    }

    protected override void OnShowStart()
    {
        // With no selected animal, the field keeps whatever name it held from the previous
        // showing.
        if (UiState.SelectedAnimal != null)
        {
            PlayerName = UiState.SelectedAnimal.AnimalName;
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

    public ICommand CloseCommand
    {
        get => _closeCommand;
        set => SetProperty(ref _closeCommand, value, nameof(CloseCommand));
    }

    public ICommand SubmitCommand
    {
        get => _submitCommand;
        set => SetProperty(ref _submitCommand, value, nameof(SubmitCommand));
    }

    private void OnClickClose()
    {
        View.Hide(true);
    }

    private void OnClickSubmit()
    {
        // UiState.SelectedAnimal must be set here because its Id is read; the payload order is Id
        // first, then the name.
        NetworkFactory.SendOperationEvent(OperationEventCode.RenameAnimal, new object[]{UiState.SelectedAnimal.Id,PlayerName});
        View.Hide(true);
    }

    public string PlayerName
    {
        get => _playerName;
        set => SetProperty(ref _playerName, value, nameof(PlayerName));
    }

    public static void Show()
    {
        Instance.View.Show(true);
    }
}
