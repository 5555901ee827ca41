/*
 * Shows a siege announcement in a view. Callers set the static Announcement, and each time the
 * view starts showing it copies that announcement's title and content into the bound properties.
 */
using DG.Tweening;
using ExitGames.Client.Photon;
using Peppermint.DataBinding;
using UnityEngine;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Protocol;

//攻城战 客户端进入战斗不断推送消息 “xx进攻了xx据点”
public class 视图_攻城战_进攻据点 : BaseViewModel<视图_攻城战_进攻据点> {
    /// <summary>
    /// Static, so every instance shares one value, and it is read only when a show starts.
    /// </summary>
    public static AnnouncementObject Announcement;

    #region  成员属性
    private string _title;

    public string Title {
        get { return _title; }
        set { SetProperty(ref _title, value); }
    }

    private string _content;

    public string Content {
        get { return _content; }
        set { SetProperty(ref _content, value); }
    }
    #endregion
    #region  事件
    #endregion
    #region  绑定
    protected override void OnStart() {}
    protected override void OnShowStart() {
        // When no announcement is set, the title and content from the previous show stay on
        // screen.
        if (Announcement != null) {
            Title = Announcement.title;
            Content = Announcement.content;
        }
    }
    protected override void OnShowFinished() {}
    protected override void OnHideStart() { }
    protected override void OnHideFinished() {}
    #endregion
}
