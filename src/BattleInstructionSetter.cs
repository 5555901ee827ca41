/*
 * A button that, when clicked, hands its inspector-set instruction and owner to 战斗界面.SetBI.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class BattleInstructionSetter : MonoBehaviour
{
    public BiOwner Owner;
    public BattleInstruction BI;
    private Button btn;
    
    private void Awake()
    {
        // RequireComponent guarantees a Button here, so the click listener is always attached in
        // Awake.
        btn = GetComponent<Button>();
        btn.onClick.AddListener(SetInstructionType);
    }

    /// <summary>
    /// 设置输入处理
    /// </summary>
    private void SetInstructionType()
    {
        战斗界面.Instance.SetBI(BI,Owner);
    }
}
