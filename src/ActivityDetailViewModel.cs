/*
 * Looks up an activity record by id in the static activity table, copies its name, description and
 * icon into bindable properties published under the source name "ActivityDetailViewModel", then
 * shows the attached UI view. Awake sets the static Instance so other code can call
 * ShowActivityDetail. An unknown id only shows a bubble message, leaving the previous values and
 * the view as they were.
 */
using System.Linq;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using UnityEngine;

public class ActivityDetailViewModel : BindableMonoBehaviour
{
    public static ActivityDetailViewModel Instance;

    public Doozy.Engine.UI.UIView _View;

    private ActivityObject Meta;

    #region 绑定字段

    private string _activityName;

    public string ActivityName
    {
        get => _activityName;
        set => SetProperty(ref _activityName, value, "ActivityName");
    }

    private string _activityDesc;

    public string ActivityDesc
    {
        get => _activityDesc;
        set => SetProperty(ref _activityDesc, value, "ActivityDesc");
    }

    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set => SetProperty(ref _sprite, value, "Sprite");
    }

    #endregion

    private void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    private void Start()
    {
        BindingHelper.AddSource("ActivityDetailViewModel", this);
    }

    public void ShowActivityDetail(int activityId)
    {
        // Meta holds the result of the latest lookup, so a missing id leaves it null.
        Meta = MetaTable<ActivityObject>.ItemList.FirstOrDefault(p => p.Id == activityId);
        if (Meta == null)
        {
            视图_冒泡消息.ShowMessage("活动不存在 {0}", activityId);
            return;
        }

        Debug.LogFormat("activity info {0}", Meta.Icon);

        ActivityName = Meta.Name;
        ActivityDesc = Meta.Desc;
        Sprite = Meta.Icon;


        _View.Show(true);
    }
}
