using System.Collections;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.视图;
using Peppermint.DataBinding;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Battle unit in the scene: its model box and the view model it shows.
/// One copy stands for each unit of BattleManager's list; its data context holds the unit.
/// </summary>
public class BattleItemBinder : MonoBehaviour
{
    public CharacterModelBox ModelBox;
    public BattleItemViewModel ViewModel;
    public Vector3 NameOffset = new Vector3(0, 0.6f, 0);
    public Vector3 BarOffset = new Vector3(0, 0.3f, 0);

    private IDataContext dataContext;
    private List<IBinding> bindingList;
    private BattleUnitBarViewModel.ItemViewModel barVm;

    /// <summary>
    /// The unit's bars follow its HpBar and MpBar once they stand over its head.
    /// </summary>
    public float HpBar
    {
        set { barVm?.SetHpBar(value); }
    }

    public float MpBar
    {
        set { barVm?.SetMpBar(value); }
    }

    /// <summary>
    /// The unit stands on its seat and loads its model, facing the unit's angle; then the unit
    /// holds this binder and the model, and its name and bars stand over its head.
    /// </summary>
    public BattleItemViewModel Unit
    {
        set
        {
            ViewModel = value;
            transform.position = value.TeleportPosition;
            StartCoroutine(LoadModelAsync(value));
        }
    }

    void Start()
    {
        ModelBox = GetComponent<CharacterModelBox>();
        bindingList = new List<IBinding> { new Binding("ViewModel", this, "Unit"), new Binding("HpBar", this, "HpBar"), new Binding("MpBar", this, "MpBar") };
        BindingUtility.AddBinding(bindingList, transform, out dataContext);
    }

    void OnDestroy()
    {
        BindingUtility.RemoveBinding(bindingList, dataContext);
        if (barVm != null)
        {
            BattleNameViewModel.UnBind(ModelBox.Header);
            BattleUnitBarViewModel.UnBind(ModelBox.Header);
        }
    }

    private IEnumerator LoadModelAsync(BattleItemViewModel vm)
    {
        if (vm.Meta == null)
        {
            yield break;
        }

        var handle = Addressables.InstantiateAsync(vm.Meta.ModelPrefab, transform.position, Quaternion.identity, transform);
        yield return handle;
        if (handle.Status != AsyncOperationStatus.Succeeded)
        {
            yield break;
        }

        ModelBox.Model = handle.Result.GetComponent<CharacterModel>();
        ModelBox.Model.ModelMeta = vm.Meta;
        ModelBox.Model.SetAngle(vm.Angle, true);
        vm.SetModelReady(this);
        BattleNameViewModel.Bind(ModelBox.Header, NameOffset).SetName(vm.MmoName, Color.white);
        barVm = BattleUnitBarViewModel.Bind(ModelBox.Header, BarOffset);
        barVm.SetHpBar(vm.HpBar);
        barVm.SetMpBar(vm.MpBar);
    }
}
