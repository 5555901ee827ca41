/*
 * A confirmation panel for sending a friend request to one player. Show copies the caller's values
 * into bindable properties, finds the icon through the character table's ModelMeta, and opens the
 * view. Add sends 添加好友 with the PlayerId from the most recent Show call and then hides the view.
 */
using Hope.Common;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System.Linq;
using UnityEngine;

public class 视图_好友_添加好友 : BaseViewModel<视图_好友_添加好友>
{
    string _playerName;
    MongoDB.Bson.ObjectId _playerId;
    string _sprite;
    int _stage;
    int _level;

    //玩家名称
    public string PlayerName
    {
        get { return this._playerName; }
        set { this.SetProperty(ref this._playerName, value, "PlayerName"); }
    }

    public MongoDB.Bson.ObjectId PlayerId
    {
        get { return this._playerId; }
        set { this.SetProperty(ref this._playerId, value, "PlayerId"); }
    }
    public string Sprite
    {
        get { return _sprite; }
        set { this.SetProperty(ref this._sprite, value, "Sprite"); }
    }

    public int Stage
    {
        get { return _stage; }
        set { this.SetProperty(ref this._stage, value, "Stage"); }
    }

    public int Level
    {
        get { return _level; }
        set { this.SetProperty(ref this._level, value, "Level"); }
    }

    void Start()
    {
        // Registered under this fixed name so that bindings referring to "FriendAddViewModel"
        // resolve to this instance.
        BindingHelper.AddSource("FriendAddViewModel", this);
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
    //上面都是模板

    public void Show(MongoDB.Bson.ObjectId id, byte characterId,string playerName, byte stage, byte level)
    {
        PlayerName = playerName;
        PlayerId = id;
        Stage = stage;
        Level = level;

        //根据物种ID查找模型表再获取头像信息
        ModelObject meta = MetaTable<CharacterObject>.ItemList.FirstOrDefault((p) => p.Id == characterId).ModelMeta;
        Sprite = meta.IconPrefab;

        View.Show(true);
    }

    public void Add()
    {
        // The request carries only the stored PlayerId; hiding the view follows immediately
        // without waiting for a reply.
        NetworkFactory.SendOperationEvent(OperationEventCode.添加好友, new object[] { this.PlayerId });
        this.View.Hide(true);
    }
}
