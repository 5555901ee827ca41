/*
 * Shows the details of the equipment stored in UiState.SelectedPlayerEquipment. 刷新 clears both
 * gain lists and fills the name, description, icon and base gains from that metadata. It also asks
 * the server for the part's details, and the reply appends the refinement gains. The view opens
 * either through Show, which records the graph node used by the refine button, or through
 * ShowSingleView, which refreshes and then opens SingleView.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ExitGames.Client.Photon;

using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;

using Peppermint.DataBinding;
using Assets.Scripts;
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine.UI;

public class 视图_角色装备详情 : BaseViewModel<视图_角色装备详情>
{
    public class GainItemViewModel : BindableObject
    {
        string _name;
        string _gainValue;
        public GainItemViewModel(string name, string v)
        {
            Name = name;
            GainValue = v;
        }

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, "Name"); }
        }

        public string GainValue
        {
            get { return _gainValue; }
            set { SetProperty(ref _gainValue, value, "GainValue"); }
        }
    }

    string _equipmentName;
    /// <summary>
    /// Starts as "装备", and nothing in this class changes it.
    /// </summary>
    string _category = "装备";
    string _equipmentDesc;
    string _sprite;
    public UIView SingleView;
    public string NextNodeName;
    protected override void OnStart()
    {

    }

    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.角色_装备_详情, 角色_装备_详情);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.角色_装备_详情, 角色_装备_详情);
    }

    /// <summary>
    /// The reply only appends, so it relies on 刷新 having cleared RefineGain before the request; two
    /// requests in flight would add both sets. Unknown gain ids are logged and skipped.
    /// </summary>
    private void 角色_装备_详情(EventData response)
    {
        if (GameUtils.TryReadDic(response.Parameters, 1, out IList list) && list != null)
        {
            foreach (IntItem item in list)
            {
                GainObject gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (gainMeta == null)
                {
                    Debug.LogErrorFormat("炼化属性不存在 " + item.Id);
                    continue;
                }
                RefineGain.Add(new GainItemViewModel(gainMeta.Name, gainMeta.ToPanelString(item.V)));
            }
        }
    }

    protected override void OnShowStart()
    {
        刷新();
    }

    private void 刷新()
    {
        Instance.BaseGain.Clear();
        RefineGain.Clear();

        EquipmentObject meta = UiState.SelectedPlayerEquipment;
        // With no selected equipment, both lists stay empty, the text fields keep their previous
        // values, and no request is sent.
        if (meta != null )
        {
            NetworkFactory.SendOperationEvent(OperationEventCode.角色_装备_详情, new object[] { (byte)meta.Part });

            Instance.EquipmentName = meta.Name;
            Instance.EquipmentDesc = meta.Desc;
            Instance.Sprite = meta.Icon;

            Instance.BaseGain.Clear();
            foreach (IntItem item in meta.PlayerBaseGain)
            {
                GainObject gainMeta = MetaTable<GainObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);

                GainItemViewModel vm = new GainItemViewModel(gainMeta.Name, gainMeta.ToPanelString(item.V));
                Instance.BaseGain.Add(vm);
            }
        }
    }

    protected override void OnShowFinished() { }

    protected override void OnHideStart() { }

    protected override void OnHideFinished() { }

    public void 升级按钮()
    {
    }

    public void 炼化按钮 ()
    {
    }

    public string EquipmentName
    {
        get { return _equipmentName; }
        set { SetProperty(ref _equipmentName, value, "EquipmentName"); }
    }

    public string Category
    {
        get { return _category; }
        set { SetProperty(ref _category, value, "Category"); }
    }

    public string EquipmentDesc
    {
        get { return _equipmentDesc; }
        set { SetProperty(ref _equipmentDesc, value, "EquipmentDesc"); }
    }
    
    public string Sprite
    {
        get { return _sprite; }
        set { SetProperty(ref _sprite, value, "Sprite"); }
    }

    public ObservableList<GainItemViewModel> BaseGain { get; set; } = new ObservableList<GainItemViewModel>();
    public ObservableList<GainItemViewModel> RefineGain { get; set; } = new ObservableList<GainItemViewModel>();


    /// <summary>
    /// Records the node that 点击装备炼化按钮 loads later, then opens the main view.
    /// </summary>
    public static void Show(string nextNodeName)
    {
        Instance.NextNodeName = nextNodeName;
        Instance.View.Show(true);
    }
    /// <summary>
    /// Refreshes before opening SingleView, because this path does not go through OnShowStart in
    /// this class.
    /// </summary>
    public static void ShowSingleView()
    {
        Instance.刷新();
        Instance.SingleView.Show(true);
    }

    /// <summary>
    /// Does nothing without a selection and shows a bubble message below level 30. Otherwise it
    /// loads NextNodeName under "角色", the node name last passed to Show.
    /// </summary>
    public void 点击装备炼化按钮()
    {
        if (UiState.SelectedPlayerEquipment == null)
        {
            return;
        }
        if (UiState.SelectedPlayerEquipment.Level < 30)
        {
            视图_冒泡消息.ShowMessage("装备30级后开启炼化");
            return;
        }
        GraphNodeLoader.LoadNode("角色", NextNodeName);
    }
}
