/*
 * Shows a popup for each hero the server reports gaining, one at a time. Report events push type
 * ids onto a stack. When nothing is on screen, the newest id is popped and shown at once. Each OK
 * press pops the next id or, when none remain, hides the view. _currentAnimalId marks whether a
 * popup is showing: 0 means idle. SetupAnimal fills name, quality, model and level-0 spell icons
 * from the meta tables.
 */
using Assets.Scripts.视图;
using DG.Tweening;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Peppermint.DataBinding;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class 视图_获得武将提示 : BaseViewModel<视图_获得武将提示>
{
    #region 协议
    void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.提示_获得武将, 提示_获得武将);
        NetworkFactory.AddSubEventListener(SubEventCode.里程碑_招募第一个武将, 里程碑_招募第一个武将);
    }

    void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.提示_获得武将, 提示_获得武将);
        NetworkFactory.RemoveSubEventListener(SubEventCode.里程碑_招募第一个武将, 里程碑_招募第一个武将);
    }

    /// <summary>
    /// Reads no parameters and only sets RealAnimal to true.
    /// </summary>
    void 里程碑_招募第一个武将(ExitGames.Client.Photon.EventData response)
    {
        Debug.LogFormat("里程碑_招募第一个武将");
        RealAnimal = true;
    }

    /// <summary>
    /// Parameter 1 is the hero type id and parameter 2 the RealAnimal flag, which applies to
    /// whatever is shown next. For example, reports for 5 and then 7 while idle show 5 at once,
    /// queue 7, and the next OK shows 7.
    /// </summary>
    void 提示_获得武将(ExitGames.Client.Photon.EventData response)
    {
        short animalId;
        GameUtils.TryReadDic(response.Parameters, 1, out animalId);
        bool show;
        GameUtils.TryReadDic(response.Parameters, 2, out show);
        Debug.LogFormat("提示_获得武将 " + show);
        _animalList.Push(animalId);
        this.RealAnimal = show;
        if (_currentAnimalId == 0)
        {
            SetupAnimal(_animalList.Pop());
        }
    }
    #endregion

    /// <summary>
    /// Acts only when ids are queued, popping and showing the next one in place of any current
    /// popup.
    /// </summary>
    public static void Show()
    {
        if (Instance._animalList.Count > 0)
        {
            Instance.OnClickOkCommand(); 
        }        
    }

    protected override void OnStart()
    {
        ClickCommand = new DelegateCommand(OnClickOkCommand);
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


    #region 绑定属性
    ICommand _clickCommand;
    public ICommand ClickCommand
    {
        get { return _clickCommand; }
        set { SetProperty(ref _clickCommand, value); }
    }

    string _animalName;
    public string AnimalName
    {
        get { return _animalName; }
        set { SetProperty(ref _animalName, value); }
    }

    string _animalDesc;
    /// <summary>
    /// 武将描述
    /// </summary>
    public string AnimalDesc
    {
        get { return _animalDesc; }
        set { SetProperty(ref _animalDesc, value); }
    }

    string _modelName;
    public string ModelName
    {
        get { return _modelName; }
        set
        {
           
            SetProperty(ref _modelName, value);
        }
    }

    AnimalQualityTypeCode _quality;
    /// <summary>
    /// 武将品阶
    /// </summary>
    public AnimalQualityTypeCode Quality
    {
        get { return _quality; }
        set { SetProperty(ref _quality, value); }
    }
    public ObservableList<AnimalSpellViewModel> FixSpellList { get; set; } = new ObservableList<AnimalSpellViewModel>();

    /// <summary>
    /// 所属势力
    /// </summary>
    CountryTypeCode _country;
    public CountryTypeCode Country
    {
        get { return _country; }
        set { SetProperty(ref _country, value); }
    }

    bool _hasNext;
    public bool HasNext
    {
        get { return _hasNext; }
        set { SetProperty(ref _hasNext, value); }
    }

    bool _realAnimal;
    public bool RealAnimal
    {
        get { return _realAnimal; }
        set { SetProperty(ref _realAnimal, value); }
    }
    #endregion

    AnimalObject _animalMeta;

    /// <summary>
    /// Id of the hero on screen. It is set in SetupAnimal and reset to 0 by the final OK, which
    /// lets a new report display immediately.
    /// </summary>
    short _currentAnimalId;

    /// <summary>
    /// A stack, so the most recently reported hero is shown first.
    /// </summary>
    protected Stack<short> _animalList = new Stack<short>();

    void OnClickOkCommand()
    {
        if (_animalList.Count > 0)
        {
            short animalTypeId = _animalList.Pop();
            Debug.LogFormat("----- 开始显示武将 " + animalTypeId);
            SetupAnimal(animalTypeId);
        }
        else
        {
            _currentAnimalId = 0;
            View.Hide();
        }
    }



    /// <summary>
    /// Shows the view before filling it. HasNext is true only if ids are still queued after this
    /// one was popped. If no AnimalObject matches, the view shows with the previous hero's values.
    /// AnimalDesc receives the quality enum's name.
    /// </summary>
    public void SetupAnimal(short animalTypeId)
    {
        _currentAnimalId = animalTypeId;

        View.Show();

		if (_animalList.Count > 0)
		{
            HasNext = true;
        }
		else
        {
            HasNext = false;
        }

        _animalMeta = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalTypeId);

        if (this._animalMeta != null)
        {
            ModelName = this._animalMeta.PrefabModel.Name;
            AnimalDesc = this._animalMeta.Quality.ToString();
            AnimalName = this._animalMeta.AnimalName;
            Quality = this._animalMeta.Quality;

            //技能图标
            FixSpellList.Clear();

            // Each Star0 entry gives a spell Id and its level in V. Spells missing from the
            // SpellObject table are skipped.
            foreach (var item in _animalMeta.Star0)
            {
                var meta = MetaTable<SpellObject>.ItemList.FirstOrDefault(p => p.Id == item.Id);
                if (meta != null)
				{
                    AnimalSpellViewModel spellvm = new AnimalSpellViewModel(item.Id)
                    {
                        Sprite = meta.Icon,
                        Level = item.V
                    };

                    FixSpellList.Add(spellvm);
                }
            }
        }
    }
}
