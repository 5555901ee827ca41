/*
 * Drives a recruitment screen: when shown it asks the server for recruitment basics, fills bound
 * properties from the reply, and sends a recruit request built from the selected recruitment type
 * and faction. Network listeners and the task progress bar's static stop event are attached in
 * OnEnable and detached in OnDisable. IsShowing acts as a busy flag: TestAdd sets it and refuses
 * to send while it is set, and the basics reply or the progress bar stopping clears it. A looping
 * coroutine counts _second down into TimeString, and once _second is zero it calls OnShowStart to
 * request the basics again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using ExitGames.Client.Photon;
using MEC;

public class 视图_武将招募 : BaseViewModel<视图_武将招募>
{
	/// <summary>
	/// Selected faction filter; 乱 stands for no single faction, which 选择阵营 and RangeName treat as
	/// all factions.
	/// </summary>
	private CountryTypeCode _country;
	private bool _hasCountry;
	private int _propAmount;
	private int _remainCount;
	private int _price;
	private CountryTypeCode _finalCountry;
	private bool _isShowing;
    private bool _free;
    /// <summary>
    /// Remaining seconds, set from the basics reply and decremented once per tick by CountDown.
    /// </summary>
    private short _second;
    private string _timeString;
    private CoroutineHandle _countDown;

    private string _animalName;
    private string _animalDesc;
    private string _modelName;
    /// <summary>
    /// The three modes TestAdd maps to different outgoing requests.
    /// </summary>
    public enum RecruitmentType : byte
    {
	    消耗1个招募令,
		消耗10个元宝,
		连续10次招募,
    }

    private RecruitmentType _招募类型;
    private void OnEnable()
    {
        NetworkFactory.AddSubEventListener(SubEventCode.animal_招募, 武将_招募_一次);
        NetworkFactory.AddSubEventListener(SubEventCode.animal_招募_基本信息, 武将_招募_基本信息);
        // A static event holds a reference to this instance until the handler is removed, so
        // OnDisable must unsubscribe with the same method.
        视图_任务进度条.OnTaskStop += OnTaskStoped;
    }

    private void OnDisable()
    {
        NetworkFactory.RemoveSubEventListener(SubEventCode.animal_招募, 武将_招募_一次);
        NetworkFactory.RemoveSubEventListener(SubEventCode.animal_招募_基本信息, 武将_招募_基本信息);
        视图_任务进度条.OnTaskStop -= OnTaskStoped;
    }

    private void OnTaskStoped()
    {
        IsShowing = false;
    }

    /// <summary>
    /// Reads parameters keyed 1 to 6 from the reply: faction, a flag, prop amount, seconds, price
    /// and remaining count.
    /// </summary>
    private void 武将_招募_基本信息(EventData response)
    {
        CountryTypeCode country;
        GameUtils.TryReadDic(response.Parameters, 1, out country);
        bool free;
        GameUtils.TryReadDic(response.Parameters, 2, out free);
        int propAmount;
        GameUtils.TryReadDic(response.Parameters, 3, out propAmount);
        short second;
        GameUtils.TryReadDic(response.Parameters, 4, out second);

        int price;
        GameUtils.TryReadDic(response.Parameters, 5, out price);
        byte remainCount;
        GameUtils.TryReadDic(response.Parameters, 6, out remainCount);
        // Clears the busy flag so TestAdd can send again.
        IsShowing = false;
        // Free is stored as the inverse of the flag under key 2.
        Free = !free;
        // The field is written directly, with no change notification, so TimeString only changes
        // on the next countdown tick.
        _second = second;

        if (country == CountryTypeCode.乱)
        {
            HasCountry = false;
        }
        else
        {
            HasCountry = true;
        }
        PropAmount = propAmount;
        // The remaining count arrives as a byte and widens to int here.
        RemainCount = remainCount;
        Price = price;

    }

    /// <summary>
    /// Acts as a toggle: picking the faction that is already selected resets Country to 乱, and
    /// picking another one replaces it. Strings that are not enum member names are ignored.
    /// </summary>
    public void 选择阵营(string countryString)
    {
        CountryTypeCode country;
        if (Enum.TryParse(countryString, out country))
        {
            if (Country == country)
            {
                Country = CountryTypeCode.乱;
            }
            else
            {
                Country = country;
            }

            if (Country == CountryTypeCode.乱)
            {
                RangeName = "全部阵营";
            }
            else if (Country == CountryTypeCode.群)
            {
                RangeName = "群雄阵营";
            }
            else
            {
                // Any other faction is labelled with its enum member name followed by 国阵营.
                RangeName = $"{Country}国阵营";
            }
        }
    }

    public void CloseButton()
    {
        GraphNodeLoader.LoadNode("其他", "default");
    }

	/// <summary>
	/// The recruit reply reads no parameters; it only shows the two reward prompts, and it does not
	/// clear IsShowing.
	/// </summary>
	private void 武将_招募_一次(EventData response)
	{
		视图_获得武将提示.Show();
		视图_获得道具提示.Show();
	}

    protected override void OnStart()
    {
	    // Every view starts in single-token mode.
	    招募类型 = RecruitmentType.消耗1个招募令;
        // The countdown runs on the FixedUpdate segment and keeps looping until the view is
        // destroyed.
        _countDown = Timing.RunCoroutine(CountDown(), Segment.FixedUpdate);
    }

    private void OnDestroy()
    {
        // Stops the looping countdown, which otherwise has no exit.
        Timing.KillCoroutines(_countDown);
    }

    IEnumerator<float> CountDown()
    {
        while (true)
        {
	        yield return MEC.Timing.WaitForSeconds(1.0f);
	        if (_second > 0)
	        {
		        _second--;
                // Example: _second 3661 is decremented to 3660 and formats as "01:01:00". The hh
                // specifier shows only the hours component, so days are not shown.
                TimeSpan ts = TimeSpan.FromSeconds(_second);
                TimeString = ts.ToString(@"hh\:mm\:ss");

            }
	        else
	        {
                // While _second stays at zero, this runs on every tick, so the basics request is
                // sent once a second until a reply sets a positive value.
                OnShowStart();
            }
        }
    }

    /// <summary>
    /// Resets the faction and the busy flag; the answer arrives through 武将_招募_基本信息.
    /// </summary>
    protected override void OnShowStart()
    {
        Country = CountryTypeCode.乱;
        IsShowing = false;
        NetworkFactory.SendOperationEvent(OperationEventCode.animal_招募_基本信息);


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

    public CountryTypeCode Country
    {
        set { SetProperty(ref _country, value); }
        get { return _country; }
    }

    public bool HasCountry
    {
        set { SetProperty(ref _hasCountry, value); }
        get { return _hasCountry; }
    }

    public int PropAmount
    {
        set { SetProperty(ref _propAmount, value); }
        get { return _propAmount; }
    }

    public int RemainCount
    {
        set { SetProperty(ref _remainCount, value); }
        get { return _remainCount; }
    }

    public int Price
    {
        set { SetProperty(ref _price, value); }
        get { return _price; }
    }

    /// <summary>
    /// Sends one recruit request for the current mode and faction, ignoring calls while a previous
    /// request is still marked busy.
    /// </summary>
    public void TestAdd()
    {
	    if (IsShowing)
	    {
		    return;
	    }
	    IsShowing = true;
	    switch (招募类型)
	    {
		    case RecruitmentType.消耗1个招募令:
			    NetworkFactory.SendOperationEvent(OperationEventCode.animal_招募, Country);
			    break;
		    case RecruitmentType.消耗10个元宝:
			    // The extra true argument separates the ingot mode from the token mode, which
			    // share the same operation code.
			    NetworkFactory.SendOperationEvent(OperationEventCode.animal_招募, Country,true);
			    break;
		    case RecruitmentType.连续10次招募:
			    NetworkFactory.SendOperationEvent(OperationEventCode.animal_招募_满10次, Country);
			    break;
		    default:
			    // Only reachable if 招募类型 holds a value outside the three enum members, for example
			    // through a cast.
			    throw new ArgumentOutOfRangeException();
	    }
    }

    public bool IsShowing
    {
	    set { SetProperty(ref _isShowing, value); }
	    get { return _isShowing; }
    }


    public bool Free
    {
        set { SetProperty(ref _free, value); }
        get { return _free; }
    }

    public string TimeString
    {
        set { SetProperty(ref _timeString, value); }
        get { return _timeString; }
    }

    public string AnimalName
    {
        set { SetProperty(ref _animalName, value); }
        get { return _animalName; }
    }

    public string AnimalDesc
    {
	    set { SetProperty(ref _animalDesc, value); }
	    get { return _animalDesc; }
    }

    public string ModelName
    {
	    set { SetProperty(ref _modelName, value); }
	    get { return _modelName; }
    }

    /// <summary>
    /// Starts with the label that 选择阵营 uses for 乱.
    /// </summary>
    string _rangeName = "全部阵营";

    public RecruitmentType 招募类型
    {
	    get { return _招募类型; }
	    set { SetProperty(ref _招募类型 , value); }
    }

    public string RangeName
    {
	    set { SetProperty(ref _rangeName , value); }
	    get { return _rangeName; }
    }

    /// <summary>
    /// The argument must be an enum member name; anything else leaves the mode unchanged.
    /// </summary>
    public void 点击招募类型按钮(string recruitmentType)
    {
	    RecruitmentType type;
	    if (Enum.TryParse(recruitmentType, out type))
	    {
		    招募类型 = type;
	    }
    }
}
