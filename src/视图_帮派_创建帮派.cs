/*
 * Collects a faction name and a payment choice, then sends a FactionCreate operation. OnStart
 * binds the four commands, and each show resets the form to an empty name with gold selected. The
 * gold and crystal buttons share the single UseGold flag, so exactly one is chosen. Confirm sends
 * the name with that flag, then hides the view.
 */
using Hope.Common.Code;
using Peppermint.DataBinding;

public class 视图_帮派_创建帮派  : BaseViewModel<视图_帮派_创建帮派>
{
    private string _factionName;

    /// <summary>
    /// True selects gold and false selects crystal; there is no third state.
    /// </summary>
    private bool _useGold;
    
    public string FactionName
    {
        get { return _factionName; }
        set { this.SetProperty(ref _factionName, value, () => FactionName); }
    }

    public bool UseGold
    {
        get { return _useGold; }
        set { this.SetProperty(ref _useGold, value, () => UseGold); }
    }

   
    
    
    private ICommand _clickGoldCommand;

    public ICommand ClickGoldCommand
    {
        get { return _clickGoldCommand; }
        set { this.SetProperty(ref _clickGoldCommand, value, () => ClickGoldCommand); }
    }
    
    

    private ICommand _clickCrystalCommand;

    public ICommand ClickCrystalCommand
    {
        get { return _clickCrystalCommand; }
        set { this.SetProperty(ref _clickCrystalCommand, value, () => ClickCrystalCommand); }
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
        ClickGoldCommand = new DelegateCommand(OnClickGoldCommand);
        ClickCrystalCommand = new DelegateCommand(OnClickCrystalCommand);
        ClickConfirmCommand = new DelegateCommand(OnClickConfirmCommand);
        ClickCancelCommand = new DelegateCommand(OnClickCancelCommand);
    }

    private void OnClickCancelCommand()
    {
        View.Hide(true);
    }

    private void OnClickConfirmCommand()
    {
        // Sends whatever FactionName holds, even an empty string, and hides the view without
        // waiting for a reply.
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionCreate, FactionName, UseGold);
        View.Hide(true);
    }

    private void OnClickCrystalCommand()
    {
        UseGold = false;
    }

    private void OnClickGoldCommand()
    {
        UseGold = true;
    }

    protected override void OnShowStart()
    {
        UseGold = true;
        FactionName = "";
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

    /// <summary>
    /// Static entry point that shows the singleton instance; OnShowStart then resets the fields.
    /// </summary>
    public static void Show()
    {
        Instance.View.Show(true);
    }
}
