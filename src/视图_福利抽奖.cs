/*
 * Drives a lottery screen with a ten-slot prize wheel and an exchange list. Showing the view sends
 * a prize-list request, and its reply rebuilds the wheel items and exchange items and sets the
 * token, score, price and remaining-count fields. The draw buttons send a single-draw or ten-draw
 * request. Either reply stores the target slot id and the won props, then ShowRing moves a
 * highlight around the wheel until it lands on that slot and opens the prize popup. The lotterying
 * flag blocks new draws while a spin runs and lets OnEnable resume one; SetupAnimal separately
 * fills the animal display fields.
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
using UnityEngine;

public class 视图_福利抽奖 : BaseViewModel<视图_福利抽奖> {
    private int _remainCount;
    public int RemainCount {
        get { return _remainCount; }
        set { SetProperty(ref _remainCount, value); }
    }

    private int _price;
    public int Price {
        get { return _price; }
        set { SetProperty(ref _price, value); }
    }

    private int _score;
    public int Score {
        get { return _score; }
        set { SetProperty(ref _score, value); }
    }

    /// <summary>
    /// Sent as the only parameter of every draw request and flipped by AutoBuyCommand.
    /// </summary>
    private bool _autoBuy;
    public bool AutoBuy {
        get { return _autoBuy; }
        set { SetProperty(ref _autoBuy, value); }
    }

    private int _lotteryTokenAmount;
    public int LotteryTokenAmount {
        get { return _lotteryTokenAmount; }
        set { SetProperty(ref _lotteryTokenAmount, value); }
    }

    private ICommand _autoBuyCommand;
    public ICommand AutoBuyCommand {
        get { return _autoBuyCommand; }
        set { SetProperty(ref _autoBuyCommand, value); }
    }

    private ICommand _buySingleCommand;
    public ICommand BuySingleCommand {
        get { return _buySingleCommand; }
        set { SetProperty(ref _buySingleCommand, value); }
    }

    private ICommand _buyTenCommand;
    public ICommand BuyTenCommand {
        get { return _buyTenCommand; }
        set { SetProperty(ref _buyTenCommand, value); }
    }

    /// <summary>
    /// Props won by the latest draw: replaced on each draw result and handed to the prize popup
    /// when the spin lands.
    /// </summary>
    private List<IntIntItem> _finalProps = new List<IntIntItem>();
    /// <summary>
    /// Id of the wheel item the spin must stop on; ShowRing compares it with
    /// LotteryItemViewModel.Id, not with a list index.
    /// </summary>
    private int _finalLotteryId;

    /// <summary>
    /// One wheel slot. Id is the server's slot id, used to match draw results; RotationZ places the
    /// slot on the wheel, and Selected marks the moving highlight.
    /// </summary>
    public class LotteryItemViewModel : BindableObject {
        public PropObject Meta;
        private string _name;
        private string _desc;
        public int Id;
        public float rotationZ;

        private Quaternion rotation;

        /// <summary>
        /// Desc is not set here, so wheel items keep it null.
        /// </summary>
        public LotteryItemViewModel(int id, PropObject meta,bool isOdd, float rotationZ) {
            Id = id;
            Meta = meta;
            Name = meta.Name;
            Sprite = meta.Icon;
            IsOdd = isOdd;
            RotationZ = rotationZ;
        }

        public string Name {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Desc {
            get { return _desc; }
            set { SetProperty(ref _desc, value); }
        }

        public float RotationZ {
            get => rotationZ;
            set {
                // Rotation is recomputed only when SetProperty reports a change, so set RotationZ
                // rather than Rotation to keep the two in step; for example, 24 gives
                // Quaternion.Euler(0, 0, 24).
                if (SetProperty(ref rotationZ, value)) {
                    Quaternion quaternion = Quaternion.Euler(0, 0, rotationZ);
                    Rotation = quaternion;
                }
            }
        }

        public Quaternion Rotation {
            get => rotation;
            set => SetProperty(ref rotation, value);
        }

        private bool _selected;

        public bool Selected {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        private bool _isOdd;

        public bool IsOdd {
            get { return _isOdd; }
            set { SetProperty(ref _isOdd, value); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private string _sprite;

        public string Sprite {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
    }

    /// <summary>
    /// One exchange entry whose values are passed straight through from the prize-list reply;
    /// ExchangeCommand sends Id back to the server.
    /// </summary>
    public class ExchangeItemViewModel : BindableObject {
        public PropObject Meta;
        private string _name;
        private string _desc;
        public int Id;

        

        public ExchangeItemViewModel(int id, PropObject meta,int propAmount ,int price,int amount ,int totalAmount) {
            Id = id;
            Meta = meta;
            Name = meta.Name;
            Desc = meta.Desc;
            Sprite = meta.Icon;
            ExchangePrice = price;
            ExchangeAmount = amount;
            ExchangeTotalAmount = totalAmount;
            PropAmount = propAmount;
        }

        public string Name {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Desc {
            get { return _desc; }
            set { SetProperty(ref _desc, value); }
        }

        private int _exchangePrice;
        private int _propAmount;
        private int _exchangeAmount;
        private int _exchangeTotalAmount;

        public int ExchangePrice {
            get { return _exchangePrice; }
            set { SetProperty(ref _exchangePrice, value); }
        }

        public int PropAmount {
            get { return _propAmount; }
            set { SetProperty(ref _propAmount, value); }
        }

        public int ExchangeAmount {
            get { return _exchangeAmount; }
            set { SetProperty(ref _exchangeAmount, value); }
        }

        public int ExchangeTotalAmount {
            get { return _exchangeTotalAmount; }
            set { SetProperty(ref _exchangeTotalAmount, value); }
        }

        private ICommand _clickCommand;

        public ICommand ClickCommand {
            get { return _clickCommand; }
            set { SetProperty(ref _clickCommand, value); }
        }

        private ICommand _exchangeCommand;

        public ICommand ExchangeCommand {
            get { return _exchangeCommand; }
            set { SetProperty(ref _exchangeCommand, value); }
        }

        private string _sprite;

        public string Sprite {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }
    }

    /// <summary>
    /// Order follows the server's list, minus entries without prop meta; ShowRing indexes this list
    /// directly with nextOne.
    /// </summary>
    public ObservableList<LotteryItemViewModel> LotteryItemList { get; set; } = new ObservableList<LotteryItemViewModel>();

    public ObservableList<ExchangeItemViewModel> ExchangeItemList { get; set; } = new ObservableList<ExchangeItemViewModel>();

    private void OnEnable() {
        // Single-draw and ten-draw replies share 抽奖结果, which reads the same two keys from either
        // one.
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_福利_抽奖_奖品列表, 福利_抽奖_奖品列表);
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_福利_抽奖, 抽奖结果);
        NetworkFactory.AddSubEventListener(SubEventCode.SUB_EVENT_CODE_福利_抽奖_10次, 抽奖结果);
        // A spin that stopped with the object goes on from where it was.
        if (lotterying) {
            StartCoroutine(ShowRing());
        }
    }

    private void OnDisable() {
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_福利_抽奖_奖品列表, 福利_抽奖_奖品列表);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_福利_抽奖, 抽奖结果);
        NetworkFactory.RemoveSubEventListener(SubEventCode.SUB_EVENT_CODE_福利_抽奖_10次, 抽奖结果);
    }

    /// <summary>
    /// Stores the drawn wheel slot id and the props won, then starts the spin unless one is running;
    /// _finalLotteryId is what the spin compares against to know where to stop.
    /// </summary>
    private void 抽奖结果(EventData response) {
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(1, out int id);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(2, out IList props);
        _finalLotteryId = id;
        Debug.LogFormat("_finalLotteryId is " + _finalLotteryId);
        // Cleared first so that props from an earlier draw never reach the prize popup.
        _finalProps.Clear();
        foreach (IntIntItem prop in props) {
            Debug.LogFormat("add prop {0},{1}", prop.Id, prop.V);
            _finalProps.Add(prop);
        }
        // When a spin is already running, only the target and props change; the running chain
        // reads _finalLotteryId at every step from step 30 on and stops on the new target.
        if (!lotterying) {
            StartCoroutine(ShowRing());
        }
    }

    /// <summary>
    /// Rebuilds both lists from scratch on every reply, so a repeated reply replaces the lists
    /// rather than appending to them. Keys 1 to 6 carry the token amount, score, wheel entries,
    /// exchange entries, price and remaining count, and the count arrives as a byte.
    /// </summary>
    private void 福利_抽奖_奖品列表(EventData response) {
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(1, out int lotteryTokenAmount);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(2, out int score);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(3, out IList ls);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(4, out IList es);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(5, out int price);
        ((Dictionary<byte, object>)response.Parameters).TryReadDic(6, out byte remainCount);
        LotteryTokenAmount = lotteryTokenAmount;
        Score = score;
        RemainCount = remainCount;
        Price = price;
        LotteryItemList.Clear();
        // i is the 1-based wheel position, and the angle steps back 36 degrees per slot starting
        // at 60: i=1 gives 60, i=2 gives 24, i=10 gives -264. i advances even when AddLotteryItem
        // drops an entry, so later slots keep their angles.
        int i =1 ;
        foreach (Dictionary<byte, object> l in ls) {
            l.TryReadDic(1, out int id);
            l.TryReadDic(2, out short propTypeId);
            AddLotteryItem(id, propTypeId, GameUtils.IsOdd(i), 60 - 36*(i-1));
            i++;
        }
        ExchangeItemList.Clear();
        foreach (Dictionary<byte, object> e in es) {
            e.TryReadDic(1, out int id);
            e.TryReadDic(2, out short propTypeId);
            e.TryReadDic(3, out int exchangePrice);
            e.TryReadDic(4, out int amount);
            e.TryReadDic(5, out int totalAmount);
            e.TryReadDic(6, out int propAmount);
            AddExchangeItem(id, propTypeId,propAmount, exchangePrice, amount, totalAmount);
        }
    }

    /// <summary>
    /// Wires the three buttons; the two draw commands check lotterying on every click.
    /// </summary>
    protected override void OnStart() {
        AutoBuyCommand = new DelegateCommand(OnClickAutoBuy);
        BuySingleCommand = new DelegateCommand(OnClickBuySingle);
        BuyTenCommand = new DelegateCommand(OnClickTen);
    }

    /// <summary>
    /// Ignored while a spin runs; the reply goes to 抽奖结果, just as a single draw's does.
    /// </summary>
    private void OnClickTen() {
        if (lotterying) {
            return;
        }
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_福利_抽奖_10次, AutoBuy);
    }

    private void OnClickBuySingle() {
        if (lotterying) {
            return;
        }
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_福利_抽奖, AutoBuy);
    }

    /// <summary>
    /// Flips AutoBuy; the logged value is the one from before the flip.
    /// </summary>
    private void OnClickAutoBuy() {
        Debug.LogFormat("点击了自动购买 {0}",AutoBuy);
        if (AutoBuy) {
            AutoBuy = false;
        }
        else {
            AutoBuy = true;
        }
    }

    /// <summary>
    /// Each show requests the prize list again; the reply reaches 福利_抽奖_奖品列表 only while the
    /// listener added in OnEnable is registered.
    /// </summary>
    protected override void OnShowStart() {
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_福利_抽奖_奖品列表);
    }

    /// <summary>
    /// Entries whose propTypeId has no PropObject meta are dropped without a placeholder, so list
    /// indexes no longer match server positions after such a gap.
    /// </summary>
    private void AddLotteryItem(int id,int propTypeId,bool isOdd , float rotationZ) {
        var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta == null) {
            return;
        }
        var vm = new LotteryItemViewModel(id, meta, isOdd,rotationZ);
        vm.ClickCommand = new DelegateCommand(() => {
            视图_道具静态详情.Show(meta);
        });
        LotteryItemList.Add(vm);
    }
    
    /// <summary>
    /// The ExchangeCommand closure captures this vm, so a click sends that entry's own Id.
    /// </summary>
    private void AddExchangeItem(int id,int propTypeId,int propAmount ,int price,int amount ,int totalAmount) {
        var meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
        if (meta == null) {
            return;
        }
        var vm = new ExchangeItemViewModel(id, meta,propAmount, price,amount,totalAmount);
        vm.ClickCommand = new DelegateCommand(() => {
            视图_道具静态详情.Show(meta);
        });
        vm.ExchangeCommand = new DelegateCommand(()=> { ClickExchangeItemButton(vm); });
        ExchangeItemList.Add(vm);
    }

    private void ClickExchangeItemButton(ExchangeItemViewModel vm) {
        NetworkFactory.SendOperationEvent(OperationEventCode.OPERATION_CODE_福利_抽奖积分兑换,vm.Id);
    }

    protected override void OnShowFinished() {
    }

    protected override void OnHideStart() { }

    protected override void OnHideFinished() { }

    private bool _isShowing;

    public bool IsShowing {
        get { return _isShowing; }
        set { SetProperty(ref _isShowing, value); }
    }

    /// <summary>
    /// Index into LotteryItemList that the next step highlights; it counts down and wraps from 0 to
    /// 9.
    /// </summary>
    short nextOne;
    /// <summary>
    /// Steps taken in the current spin; reset to 0 when the spin ends.
    /// </summary>
    private int totalCount;
    /// <summary>
    /// True from the first step until the spin ends. It blocks the draw buttons, stops 抽奖结果 from
    /// starting a second chain, and makes OnEnable resume the spin.
    /// </summary>
    private bool lotterying;

    /// <summary>
    /// Each call is one 0.1 s step that highlights one slot and then starts the next step as a new
    /// coroutine, so a spin is a chain of coroutines rather than a loop. No stop is tested before
    /// step 30. From then on the spin stops when the next slot's Id equals _finalLotteryId, or
    /// gives up at step 100, so a spin lasts about 3 to 10 seconds.
    /// </summary>
    private IEnumerator ShowRing() {
        lotterying = true;
        yield return new WaitForSeconds(.1f);
        foreach (LotteryItemViewModel item in LotteryItemList) {
            item.Selected = false;
        }
        // The slot at nextOne is highlighted alone, after every other slot has been cleared.
        var lastViewModel = LotteryItemList[nextOne];
        if (lastViewModel != null) {
            lastViewModel.Selected = true;
        }

        // Starting from nextOne 0, step 1 highlights index 0, step 2 index 9 and step 3 index 8;
        // step 30 highlights index 1 and leaves nextOne at 0.
        totalCount++;
        nextOne--;
        if (nextOne < 0) {
            nextOne = 9;
        }

        if (totalCount < 30) {
            StartCoroutine(ShowRing());
        }
        else {
            // Tests the slot after the one just highlighted; on a match, that slot is selected
            // directly in place of one more step.
            var theSelectedOne = LotteryItemList[nextOne];
            if (theSelectedOne.Id == _finalLotteryId) {
                Debug.LogFormat("抽奖结束了 " + nextOne);
                // Resetting nextOne to 0 makes every spin start from index 0, whatever slot the
                // previous spin landed on.
                nextOne = 0;
                totalCount = 0;
                lotterying = false;
                if (lastViewModel != null) {
                    lastViewModel.Selected = false;
                }
                theSelectedOne.Selected = true;
                视图_获得道具提示.ShowProps(_finalProps);

            }
            else {
                // After 100 steps the spin ends with no slot chosen and no prize popup, for
                // example when the target id is not in the list.
                if (totalCount >= 100) {
                    Debug.LogFormat("抽奖结束了");
                    nextOne = 0;
                    totalCount = 0;
                    lotterying = false;
                }
                else {
                    StartCoroutine(ShowRing());
                }
            }
        }
    }
    

    private Stack<short> _animalList = new Stack<short>();

    public ObservableList<AnimalPropItemViewModel> PropListViewModel { get; set; } = new ObservableList<AnimalPropItemViewModel>();

    /// <summary>
    /// Looks up the animal meta by type id; if none matches, the name, description and model fields
    /// keep their previous values.
    /// </summary>
    public void SetupAnimal(short animalTypeId) {
        _animalMeta = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalTypeId);
        if (_animalMeta != null) {
            ModelName = _animalMeta.PrefabModel.Name;
            AnimalDesc = _animalMeta.Quality.ToString();
            AnimalName = _animalMeta.AnimalName;
        }
    }

    
    private AnimalObject _animalMeta;
    
    private string _animalName;

    public string AnimalName {
        get => _animalName;
        set => SetProperty(ref _animalName, value);
    }


    private string _animalDesc;

    public string AnimalDesc {
        get => _animalDesc;
        set => SetProperty(ref _animalDesc, value);
    }

    private string _modelName;

    public string ModelName {
        get => _modelName;
        set => SetProperty(ref _modelName, value);
    }

    public class AnimalPropItemViewModel : BindableObject {
        private PropObject _meta;

        private string _sprite;

        public string Sprite {
            get { return _sprite; }
            set { SetProperty(ref _sprite, value); }
        }

        private string _name;

        public string Name {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private int _amount;

        public int Amount {
            get { return _amount; }
            set { SetProperty(ref _amount, value); }
        }

        /// <summary>
        /// Returns itself so creation and setup can be chained; when no prop meta matches, Name,
        /// Amount and Sprite all stay unset.
        /// </summary>
        public AnimalPropItemViewModel Setup(short propTypeId,int amount) {
            _meta = MetaTable<PropObject>.ItemList.FirstOrDefault(p => p.Id == propTypeId);
            if (_meta != null) {
                Name = _meta.Name;
                Amount = amount;
                Sprite = _meta.Icon;
            }
            return this;
        }
    }
}
