/*
 * Base class for battle-screen instructions. Each concrete subclass implements OnInit and
 * OnClickTarget, and the shared helpers forward every request to the 战斗界面 singleton, so subclasses
 * never reach its graph controller directly. The helpers cover three needs: sending an action
 * request, moving the Nody graph to another node by name, and reading the graph's active node.
 */
using Doozy.Engine.Nody;
using Doozy.Engine.Nody.Models;
using UnityEngine;

public abstract class BattleInstruction : MonoBehaviour
{
   [HideInInspector]//内部赋值
   public BiOwner BiOwner;
   
   /// <summary>
   /// 当界面刷新时（拿到当前指令对应节点时）
   /// </summary>
   public abstract void OnInit();

   /// <summary>
   /// 指定目标后指令的战斗流程
   /// 注意，这只是指定目标之后的步骤
   /// </summary>
   /// <param name="seat"></param>
   public abstract void OnClickTarget(CombatSeat seat);

   #region 角色发送战斗请求

   /// <summary>
   /// 发送战斗行为请求（作为下一步操作）
   /// </summary>
   public void SendAction(string displayName, CombatSeat seat, Hope.Common.Model.BattleInstructionType instructionType,byte skillId,short propId,MongoDB.Bson.ObjectId animalId)
   {
      战斗界面.Instance.SendAction(displayName, seat, instructionType, skillId, propId, animalId);
   }

   #endregion
   
   
   #region 界面操作

   /// <summary>
   /// 界面跳转
   /// </summary>
   /// <param name="nodeName"></param>
   public void GoToNode(string nodeName)
   {
      战斗界面.Instance._GraphController.GoToNodeByName(nodeName);
   }

   /// <summary>
   /// 当前界面跳转至目标选择输入
   /// </summary>
   /// <param name="nodeName"></param>
   public void ShowSelectTarget(string nodeName, string title, string desc)
   {
      战斗界面.Instance.ShowSelectTargetNode(nodeName, title, desc);
   }

   #endregion
   
   #region 界面信息查询
   
   /// <summary>
   /// 获取当前节点
   /// </summary>
   public Node GetCurrentNode()
   {
      // Reads the active node from the same graph controller that GoToNode drives, so its result
      // follows the last jump made through that controller.
      return 战斗界面.Instance._GraphController.Graph.ActiveNode;
   }
   
   #endregion
}
