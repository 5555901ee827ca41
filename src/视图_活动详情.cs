/*
 * An activity detail popup is backed by this view model. The static Show opens the singleton view,
 * then copies the activity's name, description, icon and reward string into bound properties.
 * UseProp and DeleteProp send 道具操作 with _id and a menu code, then hide the view.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using MongoDB.Bson;
using Peppermint.DataBinding;

public class 视图_活动详情:BaseViewModel<视图_活动详情>
{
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
    
    private string _category = "活动";
    public string Category
    {
        get => _category;
        set
        {
            SetProperty(ref _category, value);
        }
    }
    private string _itemName;

    public string ItemName
    {
        get => _itemName;
        set
        {
            SetProperty(ref _itemName, value);
        }
    }
    
    private string _propList;

    public string PropList
    {
        get => _propList;
        set
        {
            SetProperty(ref _propList, value);
        }
    }
    
    private string _itemDesc;

    public string ItemDesc
    {
        get => _itemDesc;
        set
        {
            SetProperty(ref _itemDesc, value);
        }
    }
    
    private string _sprite;

    public string Sprite
    {
        get => _sprite;
        set
        {
            SetProperty(ref _sprite, value);
        }
    }

    
    private ObjectId _id;
    
    /// <summary>
    /// The menu code is cast to byte before sending. The view hides right away without waiting for
    /// any reply.
    /// </summary>
    public void UseProp()
    {
        NetworkFactory.SendOperation(OperationCode.道具操作, new object[] { _id, (byte) OperationMenuCode.使用 });
        View.Hide();
    }
    
    public void DeleteProp()
    {
        NetworkFactory.SendOperation(OperationCode.道具操作, new object[] { _id, (byte) OperationMenuCode.删除 });
        View.Hide();
    }

    /// <summary>
    /// The view is made visible first, and the fields are filled afterwards. SetProperty
    /// notifications update the bound widgets. Category is never set here, so it keeps "活动".
    /// </summary>
    public static void Show(ActivityObject meta)
    {
        Instance.View.Show();

        Instance.ItemName = meta.Name;
        Instance.ItemDesc = meta.Desc;
        Instance.Sprite = meta.Icon;
        Instance.PropList = meta.RewardString;
    }
}
