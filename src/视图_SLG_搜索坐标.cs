/*
 * Lets the player enter target coordinates, which start at 100 and 50, and sends them as a
 * LandVector. Map dragging is disabled while the view is shown, and an outside-city event whose
 * Flag is true hides it.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Model;
using Peppermint;
using Peppermint.DataBinding;

public class 视图_SLG_搜索坐标 : BaseViewModel<视图_SLG_搜索坐标>
{
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
    }

    private void OnSLG_城外信息(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, (byte)ParameterCode.Flag, out bool isClose);
        if (isClose)
        {
            View.Hide();
        }
    }

    private int _targetX;

    public int TargetX
    {
        get => _targetX;
        set => this.SetProperty(ref _targetX, value);
    }

    private int _targetY;

    public int TargetY
    {
        get => _targetY;
        set => this.SetProperty(ref _targetY, value);
    }


    public void 搜索坐标()
    {
        // The int values are cast to short and wrap outside -32768 to 32767, so 40000 becomes
        // -25536.
        var lv = new LandVector((short)TargetX, (short)TargetY);
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG出城_坐标, lv);
    }

    protected override void OnStart()
    {
        TargetX = 100;
        TargetY = 50;
    }

    protected override void OnShowStart()
    {
        视图_攻城战_SLG.EnableDrag = false;
    }

    protected override void OnShowFinished()
    {
    }

    protected override void OnHideStart()
    {
        视图_攻城战_SLG.EnableDrag = true;
    }

    protected override void OnHideFinished()
    {
    }
}
