/*
 * Lets the player enter gold and crystal amounts to donate to a faction and shows the resulting
 * contribution. A PropertyChanged handler hooked in OnStart recomputes Contribution whenever Gold
 * or Crystal changes. Confirm sends both amounts as a FactionFundDonate operation and hides the
 * view.
 */
using Hope.Common.Code;
using Peppermint.DataBinding;

public class 视图_帮派_捐献资金  : BaseViewModel<视图_帮派_捐献资金>
{
    private int _gold;

    private int _crystal;

    private int _contribution;

    public int Gold
    {
        get { return _gold; }
        set { this.SetProperty(ref _gold, value, () => Gold); }
    }

    public int Crystal
    {
        get { return _crystal; }
        set
        {
            this.SetProperty(ref _crystal, value, () => Crystal);
        }
    }

    public int Contribution
    {
        get { return _contribution; }
        set { this.SetProperty(ref _contribution, value, () => Contribution); }
    }

    private ICommand _clickCancelCommand;

    public ICommand ClickCancelCommand
    {
        get { return _clickCancelCommand; }
        set { this.SetProperty(ref _clickCancelCommand, value, () => ClickCancelCommand); }
    }

    private ICommand _clickConfirmCommand;

    public ICommand ClickConfirmCommand
    {
        get { return _clickConfirmCommand; }
        set { this.SetProperty(ref _clickConfirmCommand, value, () => ClickConfirmCommand); }
    }

    protected override void OnStart()
    {
        ClickConfirmCommand = new DelegateCommand(OnClickConfirmCommand);
        ClickCancelCommand = new DelegateCommand(OnClickCancelCommand);

        PropertyChanged += OnPropertyChanged;
    }

    /// <summary>
    /// Contribution is 20 per crystal plus 1 per whole 500 gold, using integer division: Gold 1200
    /// and Crystal 3 give 60 + 2 = 62. Setting Contribution raises this handler again, but it
    /// matches neither branch, so it does not recurse.
    /// </summary>
    private void OnPropertyChanged(object arg1, string propertyName)
    {
        var vm = (视图_帮派_捐献资金)arg1;
        if (propertyName == nameof(Gold))
        {
            Contribution = Crystal * 20 + Gold / 500;
        }
        else if (propertyName == nameof(Crystal))
        {
            Contribution = Crystal * 20 + Gold / 500;
        }
       
    }

    private void OnClickCancelCommand()
    {
        View.Hide(true);
    }

    private void OnClickConfirmCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionFundDonate, Gold,Crystal);
        View.Hide(true);
    }

    /// <summary>
    /// Resets the form on each show. Contribution is zeroed last, after the recomputations
    /// triggered by the first two assignments.
    /// </summary>
    protected override void OnShowStart()
    {
        Gold = 0;
        Crystal = 0;
        Contribution = 0;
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

    public static void Show()
    {
        Instance.View.Show(true);
    }
}
