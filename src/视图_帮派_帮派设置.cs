/*
 * Edits a faction's name and announcement. Each show clears FactionName and sends a FactionInfo
 * request. While enabled, the view listens for the FactionInfo sub-event, whose handler
 * deserializes the reply and fills both fields. Confirm sends the edited name and announcement as
 * a FactionSetting operation and hides the view; cancel only hides it.
 */
using System.Collections.Generic;
using Hope.Common.Code;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_帮派_帮派设置 : BaseViewModel<视图_帮派_帮派设置>
{
    private string _factionName;
    
    private string _announcement;
    
    
    /// <summary>
    /// The listener is tied to enable and disable, so replies are handled only while the view is
    /// active.
    /// </summary>
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.FactionInfo, 帮派_帮派详情);
    }
    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.FactionInfo, 帮派_帮派详情);
    }
    
    /// <summary>
    /// Reads parameter key 1 as a faction member entity and key 2 as a faction entity,
    /// deserializing each into a new object. Only the faction entity's Name and Announcement are
    /// copied to the bound properties.
    /// </summary>
    private void 帮派_帮派详情(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("收到了帮派详情");

        GameUtils.TryReadDic((Dictionary<byte, object>) response.Parameters, 1, out Dictionary<byte, object> d1);
        GameUtils.TryReadDic((Dictionary<byte, object>) response.Parameters, 2, out Dictionary<byte, object> d2);

        var m = new Hope.Common.Model.FactionMemberEntity();
        Hope.Common.Protocol.NetworkDataContract<Hope.Common.Model.FactionMemberEntity>.Deserialize(d1, m);
        
        var meta = new Hope.Common.Model.FactionEntity();
        Hope.Common.Protocol.NetworkDataContract<Hope.Common.Model.FactionEntity>.Deserialize(d2, meta);
        
    
        FactionName = meta.Name;
        Announcement = meta.Announcement;
    }
    
    public string FactionName
    {
        get { return _factionName; }
        set { this.SetProperty(ref _factionName, value, () => FactionName); }
    }
    public string Announcement
    {
        get { return _announcement; }
        set { this.SetProperty(ref _announcement, value, () => Announcement); }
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
    }

    private void OnClickCancelCommand()
    {
        View.Hide(true);
    }

    private void OnClickConfirmCommand()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionSetting, FactionName,Announcement);
        View.Hide(true);
    }

    protected override void OnShowStart()
    {
        // The request goes out before the name is cleared, and the reply arrives later through the
        // listener. Until then the name shows empty and Announcement keeps its last value.
        NetworkFactory.SendOperationEvent(OperationEventCode.FactionInfo);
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

    public static void Show()
    {
        Instance.View.Show(true);
    }
}
