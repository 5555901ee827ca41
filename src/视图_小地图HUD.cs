/*
 * Exposes the hero's map coordinates to data binding, updating CurrentX and CurrentY from
 * HeroManager's position-change event while the view is enabled.
 */
using Hope.Common.Model;
using Peppermint.DataBinding;

public class 视图_小地图HUD :BaseViewModel<视图_小地图HUD>
{
    private byte _currentX;

    private byte _currentY;

    private string _mapName;

    public byte CurrentX
    {
        get { return _currentX; }
        set { this.SetProperty(ref _currentX, value, () => CurrentX); }
    }
    public byte CurrentY
    {
        get { return _currentY; }
        set { this.SetProperty(ref _currentY, value, () => CurrentY); }
    }

    public string MapName
    {
        get { return _mapName; }
        set { this.SetProperty(ref _mapName, value, () => MapName); }
    }

    /// <summary>
    /// Paired with OnDisable so the static event keeps no handler for a disabled view.
    /// </summary>
    private void OnEnable()
    {
        HeroManager.OnHeroPositionChanged += OnHeroPositionChanged;
    }

    
    private void OnDisable()
    {
        HeroManager.OnHeroPositionChanged -= OnHeroPositionChanged;
    }

    /// <summary>
    /// Coordinates are cast to byte, dropping any fraction, before they reach the bound properties.
    /// </summary>
    private void OnHeroPositionChanged(Vector v)
    {
        CurrentX = (byte) v.X;
        CurrentY = (byte) v.Y;
    }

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
