/*
 * Keeps the bound values of a currency bar in step with the server. While the component is enabled
 * it listens for the currency-update sub-event. OnStart builds two list rows (gold and faction
 * battle score), wires their help and exchange commands and then asks the server for the current
 * currency. Each update deserializes a CurrencyEntity. Silver, crystal and power are formatted
 * into text and colour through GameUtils.FormatMoney, raw silver goes into the static RealSilver,
 * and gold and battle score go to the two rows. ShowOther switches the extra currencies on and
 * off, and it is reset to hidden each time the view starts showing.
 */
using System;
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Peppermint.DataBinding;
using UnityEngine;

public class 视图_货币 : BaseViewModel<视图_货币>
{
    
    /// <summary>
    /// Kept as fields so 货币_更新 can update the rows in place. They are the same objects added to
    /// ViewModelList, so the bound rows refresh through their own SetAmount.
    /// </summary>
    private CurrencyItemViewModel _goldVm;
    private CurrencyItemViewModel _factionBattleScoreVm;

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable ties delivery to the component being
        // active. While it is disabled, this view receives no currency pushes.
        NetworkFactory.AddSubEventListener(SubEventCode.货币更新, 货币_更新);
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.货币更新, 货币_更新);
    }

    /// <summary>
    /// Backs ShowOther. 查看其它货币 sets it, while 隐藏其它货币 and OnShowStart clear it.
    /// </summary>
    private bool _showOther;

    public bool ShowOther
    {
        get { return _showOther; }
        set
        {
            SetProperty(ref _showOther, value);
        }
    }

    private string _crystal;

    public string Crystal
    {
        get { return _crystal; }
        set
        {
            SetProperty(ref _crystal, value);
        }
    }

    private Color _crystalColor;

    public Color CrystalColor
    {
        get { return _crystalColor; }
        set
        {
            SetProperty(ref _crystalColor, value);
        }
    }

    private string _gold;

    public string Gold
    {
        get { return _gold; }
        set
        {
            SetProperty(ref _gold, value);
        }
    }

    private Color _goldColor;

    public Color GoldColor
    {
        get { return _goldColor; }
        set
        {
            SetProperty(ref _goldColor, value);
        }
    }

    private string _silver;

    public string Silver
    {
        get { return _silver; }
        set
        {
            SetProperty(ref _silver, value);
        }
    }

    /// <summary>
    /// Static and unformatted, so the silver number can be read without an instance and without
    /// parsing the Silver display text. It stays 0 until the first 货币_更新.
    /// </summary>
    public static long RealSilver;

    private Color _silverColor;

    public Color SilverColor
    {
        get { return _silverColor; }
        set
        {
            SetProperty(ref _silverColor, value);
        }
    }

    private string _power;

    public string Power
    {
        get { return _power; }
        set
        {
            SetProperty(ref _power, value);
        }
    }

    private Color _powerColor;

    public Color PowerColor
    {
        get { return _powerColor; }
        set
        {
            SetProperty(ref _powerColor, value);
        }
    }

    /// <summary>
    /// Rows rendered as a list, filled in OnStart with the gold row first and the faction battle
    /// score row second.
    /// </summary>
    public ObservableList<CurrencyItemViewModel> ViewModelList { get; set; } = new();


    /// <summary>
    /// Handles server currency pushes. The event parameters are copied into a fresh CurrencyEntity,
    /// and each amount is turned into display text plus colour. The two list rows do their own
    /// formatting inside SetAmount.
    /// </summary>
    private void 货币_更新(EventData response)
    {
        CurrencyEntity data = new();
        NetworkDataContract<CurrencyEntity>.Deserialize(response.Parameters, data);

        GameUtils.FormatMoney(data.Silver, out string silver, out Color silverColor);
        GameUtils.FormatMoney(data.Crystal, out string crystal, out Color crystalColor);
        GameUtils.FormatMoney(data.Power, out string power, out Color powerColor);

        // Only RealSilver keeps the number as received; Silver holds the FormatMoney text.
        RealSilver = data.Silver;

        Silver = silver;
        Crystal = crystal;
        Power = power;

        SilverColor = silverColor;
        CrystalColor = crystalColor;
        PowerColor = powerColor;
        
        // Relies on OnStart having created both rows. The currency request is only sent at the end
        // of OnStart, after they exist.
        _goldVm.SetAmount(data.Gold);
        _factionBattleScoreVm.SetAmount(data.FactionBattleScore);
    }

    private void OnCurrencyUpdated(EventData eventData)
    {
    }

    protected override void OnStart()
    {
        // Clearing first keeps the list to exactly these two rows, even if it already held items.
        ViewModelList.Clear();
        
        // The gold row has no exchange button and no ShopName. Only the battle score row gets an
        // exchange command.
        _goldVm = new CurrencyItemViewModel()
        {
            CurrencyType = CurrencyTypeCode.Gold,
            Sprite = "金币",
            HasExchangeButton = false,
        };
        
        _factionBattleScoreVm = new CurrencyItemViewModel()
        {
            CurrencyType = CurrencyTypeCode.FactionBattleScore,
            Sprite = "帮战积分",
            HasExchangeButton = true,
            ShopName = "帮战积分"
        };
        
        _goldVm.ClickHelpCommand = new DelegateCommand(() =>
        {
            视图_帮助中心.Show(1);
        });
        
        _factionBattleScoreVm.ClickHelpCommand = new DelegateCommand(() =>
        {
            视图_帮助中心.Show(1);
        });

        _factionBattleScoreVm.ClickExchangeCommand = new DelegateCommand(() =>
        {
            // Opens the shop whose ShopName equals this string in the shop meta table.
            // 视图_货币商店.Show logs an error and returns if no item matches.
            视图_货币商店.Show("帮战积分");
        });

        ViewModelList.Add(_goldVm);
        ViewModelList.Add(_factionBattleScoreVm);
        
        // Sent last, so the reply handled by 货币_更新 finds both rows already built.
        NetworkFactory.SendOperationEvent(OperationEventCode.请求货币);
    }

    public void 点击元宝按钮()
    {
        视图_冒泡消息.ShowMessage("可以通过完成任务获取元宝");
    }

    protected override void OnShowStart()
    {
        // Each show starts with the extra currencies hidden, whatever state the last visit left.
        ShowOther = false;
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

    public void 查看其它货币()
    {
        ShowOther = true;
    }

    public void 隐藏其它货币()
    {
        ShowOther = false;
    }

    /// <summary>
    /// One row of ViewModelList. It holds a currency type, an icon name, the formatted amount and
    /// its colour, a help command and an optional exchange command.
    /// </summary>
    public class CurrencyItemViewModel : BindableObject
    {
        public long Amount;

        /// <summary>
        /// Stores the raw amount in the plain, unbound field Amount. The FormatMoney text and
        /// colour are pushed through the bindable properties so the row redraws.
        /// </summary>
        public void SetAmount(long amount)
        {
            Amount = amount;

            GameUtils.FormatMoney(Amount, out string amountString, out Color amountColor);

            AmountColor = amountColor;
            AmountString = amountString;
        }

        private CurrencyTypeCode _currencyType;

        public CurrencyTypeCode CurrencyType
        {
            get { return _currencyType; }
            set
            {
                SetProperty(ref _currencyType, value);
            }
        }

        private Color _amountColor;

        public Color AmountColor
        {
            get { return _amountColor; }
            set
            {
                SetProperty(ref _amountColor, value);
            }
        }

        private string _amountString;

        public string AmountString
        {
            get { return _amountString; }
            set
            {
                SetProperty(ref _amountString, value);
            }
        }

        private ICommand _clickHelpCommand;

        public ICommand ClickHelpCommand
        {
            get { return _clickHelpCommand; }
            set
            {
                SetProperty(ref _clickHelpCommand, value);
            }
        }

        private ICommand _clickExchangeCommand;

        public ICommand ClickExchangeCommand
        {
            get { return _clickExchangeCommand; }
            set
            {
                SetProperty(ref _clickExchangeCommand, value);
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
        
        private string _shopName;

        public string ShopName
        {
            get { return _shopName; }
            set
            {
                SetProperty(ref _shopName, value);
            }
        }

        private bool _hasExchangeButton;

        public bool HasExchangeButton
        {
            get { return _hasExchangeButton; }
            set
            {
                SetProperty(ref _hasExchangeButton, value);
            }
        }
    }
}
