/*
 * Lets the player pick one target from several candidate units. Show takes object ids and looks
 * each up in MmoManager's view-model list. It builds a row with the unit's name and sprite, sorts
 * the rows by type and opens the view. Clicking a row selects that unit through HeroManager and
 * hides the view.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.视图;
using Components.Mmo.Scripts;
using Hope.Common.Code;

using MongoDB.Bson;
using Newtonsoft.Json;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_选择点击目标 : BaseViewModel<视图_选择点击目标>
{
    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }

    public ObservableList<ItemViewModel> ItemList { get; set; } = new();

    public void Show(List<ObjectId> targetList)
    {
        // A null list leaves the previous rows and the view state untouched.
        if (targetList == null)
        {
            return;
        }

        ItemList.Clear();

        foreach (var mmoId in targetList)
        {
            // Ids with no matching entry are skipped, so the list can hold fewer rows than
            // targetList.
            MmoItemViewModel meta = MmoManager.Instance.MmoViewModelList.FirstOrDefault(p => p.Id == mmoId);

            if (meta != null)
            {
                ItemViewModel vm = new ItemViewModel(meta.MmoType)
                {
                    PlayerName = meta.MmoName,
                    Sprite = meta.Sprite,
                };

                vm.ClickCommand = new DelegateCommand(() => { OnClickItem(vm); });
                vm.Id = meta.Id;
                ItemList.Add(vm);
            }
        }

        // The parameters are swapped in the comparison, so rows sort by MmoTye in descending
        // order, and a type with a larger enum value comes first.
        ItemList.Sort((y, x) => x.MmoTye.CompareTo(y.MmoTye));

        // Shown only after the list is complete. This happens even if every id was skipped and the
        // list is empty.
        View.Show(true);
    }

    private void OnClickItem(ItemViewModel vm)
    {
        // Selects the unit by the row's ObjectId, then closes the picker.
        HeroManager.Instance.选定目标单位(vm.Id);
        View.Hide(true);
    }

    /// <summary>
    /// Row data. Id and MmoTye are plain fields used for selection and sorting, not bound
    /// properties.
    /// </summary>
    public class ItemViewModel : BindableObject
    {
        public ObjectId Id;
        public MmoTypeCode MmoTye;

        public ItemViewModel(MmoTypeCode mmoType)
        {
            MmoTye = mmoType;
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set
            {
                SetProperty(ref _clickCommand, value);
            }
        }

        private string _playerName;

        public string PlayerName
        {
            get { return _playerName; }
            set
            {
                SetProperty(ref _playerName, value);
            }
        }

        private string _sprite;

        public string Sprite
        {
            get { return _sprite; }
            set
            {
                SetProperty(ref _sprite, value);
            }
        }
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
}
