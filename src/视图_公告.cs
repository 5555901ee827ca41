/*
 * Displays an announcement that other code stores in the static Announcement field. Each time the
 * view starts showing, the title and content are copied into the bound properties. When the field
 * is null, the previous text stays.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

/// <summary>
/// 公告
/// </summary>
public class 视图_公告 : BaseViewModel<视图_公告>
{
    public static AnnouncementObject Announcement;

    #region 绑定使用的属性
    string _title;
    public string Title { get => _title; set => SetProperty(ref _title, value); }
    string _content;
    public string Content { get => _content; set => SetProperty(ref _content, value); }
    #endregion

    #region View生命周期
    protected override void OnStart()
    {
     
    }

    protected override void OnShowStart()
    {
        if (Announcement != null)
        {
            Title = Announcement.title;
            Content = Announcement.content;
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
    #endregion
}
