/// <summary>
/// Holds two spell names and two spell sprite names for bindings, and each setter raises a change
/// notification through SetProperty. Its lifecycle overrides are empty, so this class sets none of
/// the values itself, and any other code that assigns them updates the bound view.
/// </summary>
public class 视图_战斗_手动指令 : BaseViewModel<视图_战斗_手动指令>
{
    public string SpellName1
    {
        get => _spellName1;
        set => this.SetProperty(ref _spellName1, value);
    }

    public string SpellName2
    {
        get => _spellName2;
        set => this.SetProperty(ref _spellName2, value);
    }

    public string SpellSprite1
    {
        get => _spellSprite1;
        set => this.SetProperty(ref _spellSprite1, value);
    }
    
    public string SpellSprite2
    {
        get => _spellSprite2;
        set => this.SetProperty(ref _spellSprite2, value);
    }

    private string _spellName1;
    private string _spellName2;
    private string _spellSprite1;
    private string _spellSprite2;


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
    }

    protected override void OnHideFinished()
    {
    }
}
