/*
 * Fills a bindable list with ten placeholder item models and exposes the component to data binding
 * under the name "BattleAnimalSkill". Start registers the component as a binding source first and
 * then runs Init, so the items are added to a list that is already registered. Each item's click
 * command is bound to the item it was created with.
 */
using MongoDB.Bson;
using Peppermint.DataBinding;
using UnityEngine;

public class BattleAnimalSkill : BindableMonoBehaviour
{
    private ObservableList<ItemViewModel> _viewModelList = new ObservableList<ItemViewModel>();
    /// <summary>
    /// Assigning a new list goes through SetProperty, so bindings are notified of the swap; Init
    /// adds to whichever list is current.
    /// </summary>
    public ObservableList<ItemViewModel> ViewModelList
    {
        get
        {
            return _viewModelList;
        }

        set
        {
            SetProperty(ref _viewModelList, value);
        }
    }


    private void Start()
    {
        BindingHelper.AddSource("BattleAnimalSkill", this);

        Init();
    }

    public class ItemViewModel : BindableObject
    {
        private ObjectId _id;
        private string _icon;
        private int _amount;
        private string _tag;
        private ICommand _clickCommand;

        public ObjectId Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public string Icon
        {
            get { return _icon; }
            set { SetProperty(ref _icon, value); }
        }
        public int Amount
        {
            get { return _amount; }
            set { SetProperty(ref _amount, value); }
        }
        public string Tag
        {
            get { return _tag; }
            set { SetProperty(ref _tag, value); }
        }
        public ICommand ClickCommand
        {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }
    }

    void Init()
    {
        // The loop runs for i from 1 to 10 inclusive, so ten items are created, with amounts 1
        // through 10.
        for (int i = 1; i <= 10; i++)
        {
            ItemViewModel itemViewModel = new ItemViewModel();
            // ObjectId parses a 24-digit hex string, so the index is left-padded with zeros to
            // that length: i = 3 gives "000000000000000000000003", and i = 10 gives "...0010",
            // read as hex 0x10.
            itemViewModel.Id = new ObjectId(i.ToString().PadLeft(24, '0'));
            itemViewModel.Icon = "";
            itemViewModel.Amount = i;
            itemViewModel.Tag = "";
            // itemViewModel is declared inside the loop body, so each lambda captures its own item
            // rather than a shared variable.
            itemViewModel.ClickCommand = new DelegateCommand(() => OnClickItem(itemViewModel));
            ViewModelList.Add(itemViewModel);
        }
    }

    void OnClickItem(ItemViewModel item)
    {
    }

    void UpdatePropAmount()
    {
        
    }
}
