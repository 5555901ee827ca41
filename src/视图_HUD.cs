/*
 * Keeps the HUD's player and active-animal fields in step with server messages: levels, icon
 * names, HP, MP and exp bar fractions, and the country name. OnEnable registers the sub-event and
 * operation-response handlers and OnDisable removes the same set. OnStart sends a CharAttribute
 * operation event, and 角色_详情 fills the player fields from the CharAttribute sub-event. Later
 * updates come either as absolute value and maximum pairs, divided into fractions, or as byte
 * percentages divided by 100. The animalId field records which animal is shown, and deactivation
 * or a failed activation zeroes the animal fields.
 */
using ExitGames.Client.Photon;
using Hope.Common.Code;
using Hope.Common.Meta;
using Hope.Common.Meta.Model;
using Hope.Common.Model;
using Hope.Common.Protocol;
using MongoDB.Bson;
using Peppermint.DataBinding;
using System.Linq;
using UnityEngine;

public class 视图_HUD : BaseViewModel<视图_HUD>
{
	private void OnEnable() {
		NetworkFactory.AddSubEventListener(SubEventCode.CharAttribute, 角色_详情);
		NetworkFactory.AddSubEventListener(SubEventCode.AnimalActiveNotify, 武将_设置参战);
		NetworkFactory.AddResponseListener(OperationCode.AnimalAttribute, OnAnimalDetail);
		NetworkFactory.AddResponseListener(OperationCode.AnimalActive, OnAnimalSetActive);
		NetworkFactory.AddSubEventListener(SubEventCode.CharNotifySimpleProperty, 角色_HUD);
		NetworkFactory.AddSubEventListener(SubEventCode.AnimalNotifySimpleProperty, 武将_HUD);
		NetworkFactory.AddSubEventListener(SubEventCode.CharNotifyPropertyExp, 角色_经验值);
		NetworkFactory.AddSubEventListener(SubEventCode.CharHpUpdate, On角色_血量更新);
		NetworkFactory.AddSubEventListener(SubEventCode.CharMpUpdate, On角色_法量更新);
		NetworkFactory.AddSubEventListener(SubEventCode.AnimalHpUpdate, On武将_血量更新);
		NetworkFactory.AddSubEventListener(SubEventCode.AnimalMpUpdate, On武将_法量更新);
	}

	private void OnDisable() {
		NetworkFactory.RemoveSubEventListener(SubEventCode.CharAttribute, 角色_详情);
		NetworkFactory.RemoveSubEventListener(SubEventCode.AnimalActiveNotify, 武将_设置参战);
		NetworkFactory.RemoveResponseListener(OperationCode.AnimalAttribute, OnAnimalDetail);
		NetworkFactory.RemoveResponseListener(OperationCode.AnimalActive, OnAnimalSetActive);
		NetworkFactory.RemoveSubEventListener(SubEventCode.CharNotifySimpleProperty, 角色_HUD);
		NetworkFactory.RemoveSubEventListener(SubEventCode.AnimalNotifySimpleProperty, 武将_HUD);
		NetworkFactory.RemoveSubEventListener(SubEventCode.CharNotifyPropertyExp, 角色_经验值);
		NetworkFactory.RemoveSubEventListener(SubEventCode.CharHpUpdate, On角色_血量更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.CharMpUpdate, On角色_法量更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.AnimalHpUpdate, On武将_血量更新);
		NetworkFactory.RemoveSubEventListener(SubEventCode.AnimalMpUpdate, On武将_法量更新);
	}

	/// <summary>
	/// Key 1 holds the current value and key 2 the maximum. For example, hp 450 of maxHp 600 gives
	/// 0.75. The float cast makes this floating-point division instead of integer division, which
	/// would give 0.
	/// </summary>
	private void On角色_血量更新(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out int hp);
		GameUtils.TryReadDic(response.Parameters, 2, out int maxHp);
		PlayerHpBar = hp / (float)maxHp;
	}

	/// <summary>
	/// Uses the same value and maximum layout as the HP handler; for example, mp 30 of 120 gives
	/// 0.25.
	/// </summary>
	private void On角色_法量更新(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out int mp);
		GameUtils.TryReadDic(response.Parameters, 2, out int maxMp);
		PlayerMpBar = mp / (float)maxMp;
	}

	/// <summary>
	/// The animal's bars use the same keys 1 and 2 as the player's bars.
	/// </summary>
	private void On武将_血量更新(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out int hp);
		GameUtils.TryReadDic(response.Parameters, 2, out int maxHp);
		AnimalHpBar = hp / (float)maxHp;
	}

	private void On武将_法量更新(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out int mp);
		GameUtils.TryReadDic(response.Parameters, 2, out int maxMp);
		AnimalMpBar = mp / (float)maxMp;
	}

	/// <summary>
	/// The id is stored even when the flag says no animal is active. In that case the icon becomes
	/// an empty string and the level and bars are zeroed, so no previous animal's values remain on
	/// screen.
	/// </summary>
	private void 武将_设置参战(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
		GameUtils.TryReadDic(response.Parameters, 2, out bool hasActiveAnimal);
		animalId = id;
		HasActiveAnimal = hasActiveAnimal;
		if (!HasActiveAnimal) {
			AnimalSprite = "";
			AnimalLevel = 0;
			AnimalHpBar = 0;
			AnimalMpBar = 0;
		}
	}

	/// <summary>
	/// Exp arrives as long values; for example, 2500 of 10000 gives 0.25.
	/// </summary>
	private void 角色_经验值(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out long exp);
		GameUtils.TryReadDic(response.Parameters, 2, out long expMax);
		PlayerExpBar = exp / (float)expMax;
	}

	/// <summary>
	/// Unlike the update handlers, HP and MP arrive here as whole percentages in bytes, so 80
	/// becomes 0.8. The icon comes from the ModelObject table by model id, and if no row matches,
	/// the previous icon stays.
	/// </summary>
	private void 角色_HUD(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out short modelId);
		GameUtils.TryReadDic(response.Parameters, 2, out short level);
		GameUtils.TryReadDic(response.Parameters, 3, out byte hpP);
		GameUtils.TryReadDic(response.Parameters, 4, out byte mpP);
		PlayerHpBar = hpP / 100f;
		PlayerMpBar = mpP / 100f;
		PlayerLevel = level;
		var model = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
		if (model != null) {
			PlayerSprite = model.IconPrefab;
		}
	}

	/// <summary>
	/// Same parameter layout as 角色_HUD, written to the animal fields instead.
	/// </summary>
	private void 武将_HUD(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, 1, out short modelId);
		GameUtils.TryReadDic(response.Parameters, 2, out short level);
		GameUtils.TryReadDic(response.Parameters, 3, out byte hpP);
		GameUtils.TryReadDic(response.Parameters, 4, out byte mpP);
		AnimalHpBar = hpP / 100f;
		AnimalMpBar = mpP / 100f;
		AnimalLevel = level;
		var model = MetaTable<ModelObject>.ItemList.FirstOrDefault(p => p.Id == modelId);
		if (model != null) {
			AnimalSprite = model.IconPrefab;
		}
	}

	/// <summary>
	/// Requests character attributes once when the view starts.
	/// </summary>
	protected override void OnStart()
	{
		NetworkFactory.SendOperationEvent(OperationEventCode.CharAttribute);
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

	/// <summary>
	/// Reads by named Parameter keys instead of raw numbers. The icon comes from the
	/// CharacterObject matching the character type, via its ModelMeta. CountryName is reset to
	/// empty first, so a None code clears any old name; otherwise the enum member's name is shown.
	/// </summary>
	private void 角色_详情(EventData response)
	{
		GameUtils.TryReadDic(response.Parameters, (byte)Parameter.CharLevel, out int level);
		GameUtils.TryReadDic(response.Parameters, (byte)Parameter.CharType, out byte characterType);
		GameUtils.TryReadDic(response.Parameters, (byte)Parameter.AttributeData, out CreatureAttribute info);
		GameUtils.TryReadDic(response.Parameters, (byte)Parameter.Exp, out long exp);
		GameUtils.TryReadDic(response.Parameters, (byte)Parameter.ExpMax, out long expMax);
		GameUtils.TryReadDic(response.Parameters, (byte)Parameter.CountryTypeCode, out CountryTypeCode countryTypeCode);
		PlayerLevel = level;
		var model = MetaTable<CharacterObject>.ItemList.FirstOrDefault(p => p.Id == characterType);
		if (model != null) {
			PlayerSprite = model.ModelMeta.IconPrefab;
		}
		PlayerHpBar = info.Hp / (float)info.HpMax;
		PlayerMpBar = info.Mp / (float)info.MpMax;
		PlayerExpBar = exp / (float)expMax;
		CountryName = "";
		if (countryTypeCode != CountryTypeCode.None) {
			CountryName = countryTypeCode.ToString();
		}
	}

	/// <summary>
	/// A nonzero ReturnCode logs the debug message and leaves every field unchanged. The object id
	/// at key 0 is stored before the active check, so animalId is updated even when key 4 reports
	/// no active animal and the rest is skipped.
	/// </summary>
	private void OnAnimalDetail(OperationResponse response)
	{
		if (response.ReturnCode != 0) {
			Debug.LogFormat(response.DebugMessage);
			return;
		}
		var parameters = response.Parameters;
		GameUtils.TryReadDic(parameters, 0, out ObjectId objId);
		animalId = objId;

		GameUtils.TryReadDic(parameters, 4, out bool hasActiveAnimal);
		if (!hasActiveAnimal) {
			return;
		}
		// Level is read from key 3, the animal type id from key 1 and the attributes from key 11.
		// The icon comes from the matching AnimalObject's PrefabModel.
		GameUtils.TryReadDic(parameters, 3, out int level);
		GameUtils.TryReadDic(parameters, 1, out int animalTypeId);
		GameUtils.TryReadDic(parameters, 11, out CreatureAttribute info);
		AnimalHpBar = info.Hp / (float)info.HpMax;
		AnimalMpBar = info.Mp / (float)info.MpMax;
		AnimalLevel = level;
		var model = MetaTable<AnimalObject>.ItemList.FirstOrDefault(p => p.Id == animalTypeId);
		if (model != null) {
			AnimalSprite = model.PrefabModel.IconPrefab;			
		}
	}

	/// <summary>
	/// Clears the HUD only when the failed id is the animal currently shown; success, or a failure
	/// for another animal, changes nothing. The icon is set to null here, whereas 武将_设置参战 uses an
	/// empty string.
	/// </summary>
	private void OnAnimalSetActive(OperationResponse response)
	{		
		GameUtils.TryReadDic(response.Parameters, 1, out ObjectId id);
		GameUtils.TryReadDic(response.Parameters, 2, out bool success);
		if (animalId == id && !success) {
			animalId = ObjectId.Empty;
			AnimalLevel = 0;
			AnimalHpBar = 0;
			AnimalMpBar = 0;
			AnimalSprite = null;
		}

	}

	#region 视图数据绑定

	/// <summary>
	/// Id of the animal the HUD reflects, compared in OnAnimalSetActive and set to ObjectId.Empty
	/// after a failed activation there.
	/// </summary>
	private ObjectId animalId;
	private int animalLevel;
	private string animalSprite;
	private int playerLevel;
	private string playerSprite;
	private string countryName;
	/// <summary>
	/// Bar fields hold fractions, e.g. 0.75 for three quarters, written by the handlers above.
	/// </summary>
	private float animalHpBar;
	private float animalMpBar;
	private float playerHpBar;
	private float playerMpBar;
	private float playerExpBar;
	private bool hasActiveAnimal;

	public int AnimalLevel
	{
		get { return animalLevel; }
		set { SetProperty(ref animalLevel, value); }
	}

	public string AnimalSprite
	{
		get { return animalSprite; }
		set { SetProperty(ref animalSprite, value); }
	}

	public int PlayerLevel
	{
		get { return playerLevel; }
		set { SetProperty(ref playerLevel, value); }
	}

	public string PlayerSprite
	{
		get { return playerSprite; }
		set { SetProperty(ref playerSprite, value); }
	}

	public string CountryName
	{
		get { return countryName; }
		set { SetProperty(ref countryName, value); }
	}

	public float AnimalHpBar
	{
		get { return animalHpBar; }
		set { SetProperty(ref animalHpBar, value); }
	}

	public float AnimalMpBar
	{
		get { return animalMpBar; }
		set { SetProperty(ref animalMpBar, value); }
	}

	public float PlayerHpBar
	{
		get { return playerHpBar; }
		set { SetProperty(ref playerHpBar, value); }
	}

	public float PlayerMpBar
	{
		get { return playerMpBar; }
		set { SetProperty(ref playerMpBar, value); }
	}

	public float PlayerExpBar
	{
		get { return playerExpBar; }
		set { SetProperty(ref playerExpBar, value); }
	}

	public bool HasActiveAnimal
	{
		get { return hasActiveAnimal; }
		set { SetProperty(ref hasActiveAnimal, value); }
	}

	#endregion
}
