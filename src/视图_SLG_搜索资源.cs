/*
 * Lets the player pick a resource type and asks the server to start a search for it on the siege
 * map. The selected SLGResourceType is a bindable property: it starts as 粮食 in OnStart and changes
 * when a page tab is clicked. 搜索资源 sends the selected type as a byte. While the view is shown, map
 * dragging on 视图_攻城战_SLG is turned off, and the view hides itself when an SLG_城外信息 event carries a
 * true status at key 3.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using MongoDB.Bson;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class 视图_SLG_搜索资源 : BaseViewModel<视图_SLG_搜索资源>
{
    private SLGResourceType _resourceType;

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
        GameUtils.TryReadDic(response.Parameters, 3, out bool status);
        if (status)
        {
            View.Hide(true);
        }
    }

    public void 搜索资源()
    {
        // The enum is sent as a single byte, so the server reads it by its underlying numeric
        // value.
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_城中搜索开始, (byte)ResourceType);
    }

    protected override void OnStart()
    {
        ResourceType = SLGResourceType.粮食;
    }

    protected override void OnShowStart()
    {
        视图_攻城战_SLG.EnableDrag = false;
    }

    protected override void OnShowFinished() { }

    protected override void OnHideStart()
    {
        视图_攻城战_SLG.EnableDrag = true;
    }

    protected override void OnHideFinished() { }

    public void ClickPageTab(string tabName)
    {
        // The tab name must match an SLGResourceType member name exactly, because Enum.TryParse
        // without the ignoreCase flag is case-sensitive. A numeric string such as "2" also parses.
        if (System.Enum.TryParse(tabName, out SLGResourceType resourceType))
        {
            ResourceType = resourceType;
        }
        else
        {
            // Any unknown tab name falls back to 粮食. This way the view always holds a valid
            // selection.
            ResourceType = SLGResourceType.粮食;
        }
    }

    public SLGResourceType ResourceType
    {
        get { return _resourceType; }
        set { this.SetProperty(ref _resourceType, value); }
    }
}
