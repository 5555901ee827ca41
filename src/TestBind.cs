/*
 * Registers this behaviour as a data-binding source under its class name, then fills it with
 * sample data for bound views: two text properties and a list holding one item view model with a
 * title, a name flag and a teleport position.
 */
using Assets.Scripts.视图;
using Peppermint;
using Peppermint.DataBinding;

using UnityEngine;
using UnityEngine.UI;

using BindableMonoBehaviour = Peppermint.DataBinding.BindableMonoBehaviour;

public class TestBind : BindableMonoBehaviour
{

    void Start()
    {
        // The source name comes from GetType().Name, so bindings must use this class's name.
        BindingHelper.AddSource(GetType().Name, this);

        PlayerName = "aaa";
        ModelName = "东方剑客";
        var a = new MmoItemViewModel(1, 1);
        a.MmoTitle = "斧头帮帮主";
        a.ShowName = true;
        a.TeleportPosition = new Vector3(3, -2, 50);
        ViewModelList.Add(a);
    }

    public ObservableList<MmoItemViewModel> ViewModelList { get; set; } = new ObservableList<MmoItemViewModel>();

    private string _playerName;
    public string PlayerName
    {
        get => _playerName;
        // Assigning through SetProperty rather than straight to the field lets bound views hear of
        // the change.
        set => SetProperty(ref _playerName, value);
    }

    private string _modelName;
    public string ModelName
    {
        get => _modelName;
        set => SetProperty(ref _modelName, value);
    }
}
