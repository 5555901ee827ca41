/*
 * Keeps one remembered battle command for the character and one for the pet, and replays the one
 * that matches the current input stage when auto mode runs. SaveAction writes into the slot chosen
 * by 战斗界面.Instance.inputStageTypeCode. EnableAuto starts the CheckInput coroutine, which waits
 * briefly and then passes the stored fields to 战斗界面.Instance.SendAction. DisableAuto stops that
 * coroutine before it sends and moves the screen back to the manual node for the stage. Start must
 * run before SaveAction, EnableAuto or DisableAuto, because it creates both slots.
 */
using Components.Responses;
using Hope.Common.Model;
using Peppermint.DataBinding;
using System.Collections;
using System.Collections.Generic;
using MongoDB.Bson;
using UnityEngine;

public class 视图_战斗_自动指令 : BindableMonoBehaviour
{
    /// <summary>
    /// One saved command. The public fields are passed straight to SendAction, while the three
    /// properties raise change notifications for the bound UI.
    /// </summary>
    public class SavedAction : BindableObject
    {
        public CombatSeat Seat;
        public BattleInstructionType InstructionType;
        public byte SkillId;
        public short PropId;

        private string _functionName = "物理攻击";
        private bool _hasFunctionName;
        /// <summary>
        /// Countdown shown while CheckInput waits; DisableAuto resets it to 0.
        /// </summary>
        private byte _remainSecond;

        public bool HasFunctionName
        {
            get => _hasFunctionName;
            set => SetProperty(ref _hasFunctionName, value);
        }

        public string FunctionName
        {
            get => _functionName;
            set => SetProperty(ref _functionName, value);
        }

        public byte RemainSecond
        {
            get => _remainSecond;
            set => SetProperty(ref _remainSecond, value);
        }
    }

    public static 视图_战斗_自动指令 Instance;

    private SavedAction _characterAction;
    private SavedAction _animalAction;
    private bool _isEnableAuto;
    private string _animalSprite;

    public SavedAction AnimalAction
    {
        get => _animalAction;
        set => SetProperty(ref _animalAction, value);
    }

    public SavedAction CharacterAction
    {
        get => _characterAction;
        set => SetProperty(ref _characterAction, value);
    }

    public bool IsEnableAuto
    {
        get => _isEnableAuto;
        set => SetProperty(ref _isEnableAuto, value);
    }

    public string AnimalSprite
    {
        get => _animalSprite;
        set => SetProperty(ref _animalSprite, value);
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Registers this object as a binding source under this name, so UI bindings can find it.
        BindingHelper.AddSource("视图_战斗_自动指令", this);
        CharacterAction = new SavedAction();
        CharacterAction.InstructionType = BattleInstructionType.技能;
        // Without character meta the character slot keeps the initial FunctionName and a SkillId
        // of 0.
        if (HeroManager.CharacterMeta != null)
        {
            CharacterAction.SkillId = (byte) HeroManager.CharacterMeta.Skill2.Id;
            CharacterAction.FunctionName = HeroManager.CharacterMeta.Skill2.Name;
        }

        AnimalAction = new SavedAction();
        AnimalAction.InstructionType = BattleInstructionType.物理;
    }

    public void EnableAuto()
    {
        // Stopping first leaves a single CheckInput running, so enabling twice does not send the
        // command twice.
        StopAllCoroutines();
        战斗界面.Instance.GoToNode("自动战斗");
        IsEnableAuto = true;
        StartCoroutine(CheckInput());
    }

    public void DisableAuto()
    {
        Debug.LogFormat("auto disabled");
        IsEnableAuto = false;
        // Cancels a CheckInput that is still waiting, so its command is not sent after auto mode
        // is turned off.
        StopAllCoroutines();
        AnimalAction.RemainSecond = 0;
        CharacterAction.RemainSecond = 0;
        // Each stage returns to its own manual-command node; any other stage leaves the screen
        // where it is.
        if (战斗界面.Instance.inputStageTypeCode == InputStageTypeCode.人物技能)
        {
            战斗界面.Instance.GoToNode("人物手动指令");
        }

        if (战斗界面.Instance.inputStageTypeCode == InputStageTypeCode.战宠技能)
        {
            战斗界面.Instance.GoToNode("武将手动指令");
        }
    }

    /// <summary>
    /// Reads the input stage once, at the start. A stage that is neither 人物技能 nor 战宠技能 sends
    /// nothing. For the character the countdown shows 1, drops to 0 after one second, and then the
    /// command is sent. For the pet the countdown is set to 0 and the command is sent after 0.2
    /// seconds. Each run sends at most one command and ends.
    /// </summary>
    private IEnumerator CheckInput()
    {
        if (战斗界面.Instance.inputStageTypeCode == InputStageTypeCode.人物技能)
        {
            CharacterAction.RemainSecond = 1;
            for (int i = 0; i < 1; i++)
            {
                yield return new WaitForSeconds(1);
                CharacterAction.RemainSecond--;
            }

            战斗界面.Instance.SendAction(CharacterAction.FunctionName, CharacterAction.Seat,
                CharacterAction.InstructionType,
                CharacterAction.SkillId, CharacterAction.PropId, ObjectId.Empty);
        }
        else if (战斗界面.Instance.inputStageTypeCode == InputStageTypeCode.战宠技能)
        {
            AnimalAction.RemainSecond = 0;
            yield return new WaitForSeconds(0.2f);
            战斗界面.Instance.SendAction(AnimalAction.FunctionName, AnimalAction.Seat, AnimalAction.InstructionType,
                AnimalAction.SkillId, AnimalAction.PropId, ObjectId.Empty);
        }
    }


    /// <summary>
    /// Overwrites only the slot for the current stage; in any other stage the call changes nothing.
    /// HasFunctionName is false for a null or empty display name.
    /// </summary>
    public void SaveAction(string displayName, CombatSeat seat, BattleInstructionType instructionType, byte skillId,
        short propId)
    {
        if (战斗界面.Instance.inputStageTypeCode == InputStageTypeCode.人物技能)
        {
            CharacterAction.SkillId = skillId;
            CharacterAction.Seat = seat;
            CharacterAction.InstructionType = instructionType;
            CharacterAction.PropId = propId;
            CharacterAction.FunctionName = displayName;
            CharacterAction.HasFunctionName = !string.IsNullOrEmpty(displayName);
        }

        if (战斗界面.Instance.inputStageTypeCode == InputStageTypeCode.战宠技能)
        {
            AnimalAction.SkillId = skillId;
            AnimalAction.Seat = seat;
            AnimalAction.InstructionType = instructionType;
            AnimalAction.PropId = propId;
            AnimalAction.FunctionName = displayName;
            AnimalAction.HasFunctionName = !string.IsNullOrEmpty(displayName);
        }
    }
}
