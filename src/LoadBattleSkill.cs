/*
 * Each OnShow call asks the server for the skill list of the configured skillType, sent as its
 * byte value 100 or 200.
 */
using MongoDB.Bson;
using Hope.Common.Model;
using Hope.Common.Code;
using UnityEngine;

public class LoadBattleSkill : MonoBehaviour
{
    public static LoadBattleSkill Instance;

    public SkillType skillType;
    public enum SkillType:byte
    {
        人物 = 100,
        武将 = 200
    }

    public void OnShow()
    {
        NetworkFactory.SendOperation(OperationCode.GetSkillList ,skillType);
    }
}
