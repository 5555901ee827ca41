/*
 * Each time this view starts showing, it formats GameManager.LocalSettings and
 * GameManager.Settings with ToVersionString into two bound version strings.
 */
using Peppermint.DataBinding;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;

public class 视图_游戏基本信息 : BaseViewModel<视图_游戏基本信息>
{
    private string _engineVersion;

    public string EngineVersion
    {
        get => _engineVersion;
        set
        {
            SetProperty(ref _engineVersion, value);
        }
    }
    
    private string _assetVersion;

    public string AssetVersion
    {
        get => _assetVersion;
        set
        {
            SetProperty(ref _assetVersion, value);
        }
    }

    protected override void OnStart()
    {
    }

    /// <summary>
    /// The strings are reread on every show instead of once in OnStart.
    /// </summary>
    protected override void OnShowStart()
    {
        EngineVersion = GameManager.LocalSettings.ToVersionString();
        AssetVersion = GameManager.Settings.ToVersionString();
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
