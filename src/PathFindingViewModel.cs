/*
 * Hides the "path finding" UI view when a HeroPathReachedEvent or a BattleStartMessage arrives.
 * Start finds the view by name in Doozy's UIView database. Both listeners are added in OnEnable
 * and removed in OnDisable, so they stay registered only while the component is enabled.
 */
using System.Linq;
using Doozy.Engine;
using Doozy.Engine.UI;
using Peppermint.DataBinding;

/// <summary>
/// 路径寻找界面视图模型
/// </summary>
public class PathFindingViewModel : BindableMonoBehaviour
{
    //视图
    UIView _view;

    /// <summary>
    /// 开始
    /// </summary>
    void Start()
    {
        // _view is null if no view has this name.
        _view = UIView.Database.FirstOrDefault(p => p.ViewName == "path finding");
    }


    /// <summary>
    /// 当开启的时候
    /// </summary>
    void OnEnable()
    {
        Message.AddListener<HeroPathReachedEvent>(OnMMEvent);
        Message.AddListener<BattleStartMessage>(OnMMEvent);
    }

    void OnMMEvent(BattleStartMessage obj)
    {
        _view.Hide(false);
    }

    void OnMMEvent(HeroPathReachedEvent obj)
    {
        _view.Hide(false);
    }

    /// <summary>
    /// /当停用的时候
    /// </summary>
    void OnDisable()
    {
        Message.RemoveListener<HeroPathReachedEvent>(OnMMEvent);
        Message.RemoveListener<BattleStartMessage>(OnMMEvent);
    }
}
