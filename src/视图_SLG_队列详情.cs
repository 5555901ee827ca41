/*
 * Shows the details of one formation: owner and target positions and names, faction short names,
 * status, a countdown, and the animals in the formation with their share of soldiers. The server's
 * SLG_队列详情 event fills every property from a deserialized FormationFullInfo and shows the view.
 * OnFormationUpdated asks for fresh details only for the same formation and only while the view is
 * visible. A FixedUpdate coroutine lowers the remaining seconds once per second. The action
 * buttons send speed-up, recall or return requests for the stored formation id and hide the view.
 * Map dragging is disabled while the view is shown.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MEC;
using MongoDB.Bson;
using Peppermint.DataBinding;
using PlayerPrefs = UnityEngine.PlayerPrefs;

public class 视图_SLG_队列详情 : BaseViewModel<视图_SLG_队列详情>
{
    /// <summary>
    /// This bound list is cleared and rebuilt from scratch on each details event.
    /// </summary>
    public ObservableList<SLGFactionAnimalViewModel> AnimalList { get; set; } = new ObservableList<SLGFactionAnimalViewModel>();
    /// <summary>
    /// Set by each details event and used by every request this view sends. Before the first event
    /// it holds the default ObjectId.
    /// </summary>
    private ObjectId formationId;

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_队列详情, OnSLG_队列详情);
        NetworkFactory.AddSubEventListener(SubEventCode.SLG_城外信息, OnSLG_城外信息);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SLG_队列详情, OnSLG_队列详情);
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

    public void OnFormationUpdated(ObjectId fid)
    {
        if (fid != formationId)
        {
            return;
        }

        // Skipping the request while hidden matters because the response handler calls View.Show.
        // Without this check, a hidden view would reopen itself on every formation update.
        if (View.IsHidden)
        {
            return;
        }
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_队列详情, formationId);
    }


    private LandVector _targetLv;
    private string _targetName;
    private string _targetFactionShortName;
    private ObjectId _targetFactionId;
    private LandVector _ownerLv;
    private string _ownerName;
    private string _ownerFactionShortName;
    private ObjectId _ownerFactionId;
    private string _remainTimeSpan;
    /// <summary>
    /// Shared between the details handler, which sets it, and the CountDown coroutine, which lowers
    /// it by one each second.
    /// </summary>
    private int _remainSecond;
    private string _factionTitle;
    private FormationStatus _formationStatus;

    public LandVector TargetLv
    {
        get { return _targetLv; }
        set { this.SetProperty(ref _targetLv, value); }
    }

    public string TargetName
    {
        get { return _targetName; }
        set { this.SetProperty(ref _targetName, value); }
    }

    public string TargetFactionShortName
    {
        get { return _targetFactionShortName; }
        set { this.SetProperty(ref _targetFactionShortName, value); }
    }

    public ObjectId TargetFactionId
    {
        get { return _targetFactionId; }
        set { this.SetProperty(ref _targetFactionId, value); }
    }

    public LandVector OwnerLv
    {
        get { return _ownerLv; }
        set { this.SetProperty(ref _ownerLv, value); }
    }

    public string OwnerName
    {
        get { return _ownerName; }
        set { this.SetProperty(ref _ownerName, value); }
    }

    public string OwnerFactionShortName
    {
        get { return _ownerFactionShortName; }
        set { this.SetProperty(ref _ownerFactionShortName, value); }
    }

    public ObjectId OwnerFactionId
    {
        get { return _ownerFactionId; }
        set { this.SetProperty(ref _ownerFactionId, value); }
    }

    public string RemainTimeSpan
    {
        get { return _remainTimeSpan; }
        set { this.SetProperty(ref _remainTimeSpan, value); }
    }

    public string FactionTitle
    {
        get { return _factionTitle; }
        set { this.SetProperty(ref _factionTitle, value); }
    }

    public FormationStatus FormationStatus
    {
        get { return _formationStatus; }
        set { this.SetProperty(ref _formationStatus, value); }
    }


    private void UpdateTimeSpan()
    {
        if (_remainSecond > 0)
        {
            _remainSecond--;

            RemainTimeSpan = GameUtils.SecondFormat(_remainSecond);
        }
        else
        {
            RemainTimeSpan = "";
        }
    }

    private void OnSLG_队列详情(EventData response)
    {
        GameUtils.TryReadDic(response.Parameters, 1, out Dictionary<byte, object> formationDic);
        GameUtils.TryReadDic(response.Parameters, 2, out IList factionList);

        // Each response is read into a new object, so no values carry over from an earlier
        // formation.
        var formationInfo = new FormationFullInfo();
        NetworkDataContract<FormationFullInfo>.Deserialize(formationDic, formationInfo);

        formationId = formationInfo.FormationId;
        FormationStatus = formationInfo.FormationStatus;
        OwnerLv = formationInfo.OwnerVector;
        OwnerName = formationInfo.OwnerName;
        OwnerFactionShortName = formationInfo.OwnerFactionShortName;
        UnityEngine.Debug.LogFormat("------ OwnerFactionShortName is " + OwnerFactionShortName);

        TargetLv = formationInfo.TargetVector;
        TargetName = formationInfo.TargetName;
        TargetFactionShortName = formationInfo.TargetFactionShortName;
        // Joins the action enum name and the status enum name with no separator between them.
        FactionTitle = formationInfo.FormationAction.ToString() + formationInfo.FormationStatus;
        // Remaining time is total minus elapsed. For example, 300 total and 120 past stores 180,
        // and the immediate UpdateTimeSpan call shows 179.
        _remainSecond = formationInfo.TotalSecond - formationInfo.PastSecond;
        UpdateTimeSpan();

        // The old entries are cleared first, so reopening the view for another formation does not
        // mix in its animals.
        AnimalList.Clear();
        // Integer division gives every entry the same share and drops the remainder. For example,
        // 1000 soldiers over 3 entries gives 333 each.
        int soldierAmount = formationInfo.TotalSoldierAmount / factionList.Count;
        // Each element is cast to Dictionary<byte, object> by the foreach. An element of any other
        // type throws InvalidCastException.
        foreach (Dictionary<byte, object> dic in factionList)
        {
            AddFactionAnimal(dic, soldierAmount);
        }

        View.Show(true);
    }

    /// <summary>
    /// One row in AnimalList: an icon prefab name, a display name, a power value and the soldier
    /// share.
    /// </summary>
    public class SLGFactionAnimalViewModel : BindableObject
    {
        private string _sprite;
        private string _name;
        private int _power;
        private int _soldierAmount;

        public string Sprite
        {
            get { return _sprite; }
            set { this.SetProperty(ref _sprite, value); }
        }
        public string Name
        {
            get { return _name; }
            set { this.SetProperty(ref _name, value); }
        }
        public int Power
        {
            get { return _power; }
            set { this.SetProperty(ref _power, value); }
        }
        public int SoldierAmount
        {
            get { return _soldierAmount; }
            set { this.SetProperty(ref _soldierAmount, value); }
        }
    }


    /// <summary>
    /// The view hides right after sending, without waiting for a server reply.
    /// </summary>
    public void 加速()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_队列加速, formationId);
        View.Hide(true);
    }

    public void 召回()
    {
        // Recall and return use the same operation code. The FormationStatus byte sent after the
        // id tells them apart.
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_队列召回, formationId, (byte)FormationStatus.召回);
        View.Hide(true);
    }

    public void 返回()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_队列召回, formationId, (byte)FormationStatus.返回);
        View.Hide(true);
    }

    IEnumerator<float> CountDown()
    {
        while (true)
        {
            yield return Timing.WaitForSeconds(1);
            UpdateTimeSpan();

        }
    }

    public void 点击起始点()
    {
        // Both map-tap methods send the same operation code and differ only in the LandVector they
        // pass: owner here, target in 点击目标点.
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_攻城战_点击目标城池, OwnerLv);
    }

    public void 点击目标点()
    {
        NetworkFactory.SendOperationEvent(OperationEventCode.SLG_攻城战_点击目标城池, TargetLv);
    }

    protected override void OnStart()
    {
        // The countdown loop never ends. It runs in the FixedUpdate segment whether or not the
        // view is shown.
        Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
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

    /// <summary>
    /// Reads the animal id, name and power from keys 1 to 3 and adds a row for each one found in
    /// the AnimalObject table.
    /// </summary>
    private void AddFactionAnimal(Dictionary<byte, object> dic, int soldierAmount)
    {
        GameUtils.TryReadDic(dic, 1, out short animalObject);
        GameUtils.TryReadDic(dic, 2, out string animalName);
        GameUtils.TryReadDic(dic, 3, out int animalPower);

        // A linear search of the meta table by id.
        var proto = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalObject);
        if (proto == null)
        {
            // Ids missing from the table add no row. The list can then be shorter than
            // factionList, even though the soldier share was divided by the full count.
            return;
        }

        var animalInfo = new SLGFactionAnimalViewModel();
        animalInfo.Sprite = proto.PrefabModel.IconPrefab;
        animalInfo.Name = animalName;
        animalInfo.Power = animalPower;
        animalInfo.SoldierAmount = soldierAmount;

        AnimalList.Add(animalInfo);
    }
}
