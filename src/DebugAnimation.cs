/*
 * Exposes one public method per animation action so inspector or UI events can drive the assigned
 * CharacterModel by hand.
 */
using DG.Tweening;
using UnityEngine;
using Doozy.Engine;
using Doozy.Engine.Nody.Models;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using UnityEngine.SceneManagement;

public class DebugAnimation : MonoBehaviour
{
    public CharacterModel Model;

    public void 攻击()
    {
        Model.PlayAttack();
    }

    public void 被攻击()
    {
        // Passing false makes the damage clip return to idle instead of dying.
        Model.PlayDamage(false);
    }

    public void 死亡()
    {
        Model.SwitchDie();
    }

    public void 站立()
    {
        Model.SwitchIdle();
    }

    public void 跑步()
    {
        Model.SwitchWalk();
    }
}
