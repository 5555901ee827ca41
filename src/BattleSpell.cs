/*
 * Controls a spell effect's timing. On Start it schedules a callback at TriggerTime. Except for
 * the 增益状态 and 减益状态 types, it also destroys its GameObject at LifeTime. A caller registers the
 * callback through OnTrigger, which must happen before TriggerTime elapses for the callback to
 * run.
 */
using Hope.Common.Code;
using System;
using System.Collections;
using UnityEngine;

public class BattleSpell : MonoBehaviour
{
    public byte EffectTypeCode;
    public BattleSpellType EffectType;

    public EffectPartType EffectPart;

    public float LifeTime = 1.5f;
    /// <summary>
    /// With the defaults the trigger fires at 1.3 s and the object is destroyed at 1.5 s. If
    /// LifeTime were below TriggerTime, the object would be gone before the callback ran.
    /// </summary>
    public float TriggerTime = 1.3f;
    public string EffectName;

    public Vector3 Rotation;
    public Vector3 PositionOffset;

    protected System.Action triggerEvent;

    private bool _triggered;
    private bool _lifeEnd;
    void Start()
    {
        // 增益状态 and 减益状态 get no AutoDestroy, so their objects stay until removed elsewhere;
        // _lifeEnd then stays false and AutoTrigger does not destroy them either.
        if (EffectType != BattleSpellType.增益状态
            && EffectType != BattleSpellType.减益状态
            )
        {
            StartCoroutine(AutoDestroy());
        }
        StartCoroutine(AutoTrigger());


    }

    IEnumerator AutoDestroy()
    {
        yield return new WaitForSeconds(LifeTime);

        Destroy(this.gameObject);

        this._lifeEnd = true;

        if ( this._triggered)
        {
            Destroy(this.gameObject);
        }

    }

    IEnumerator AutoTrigger()
    {
        yield return new WaitForSeconds(TriggerTime);
        this._triggered = true;

        triggerEvent?.Invoke();


        if (this._lifeEnd)
        {
            Destroy(this.gameObject);
        }
        Debug.LogFormat("spell end");
    }

    /// <summary>
    /// Replaces any earlier callback rather than adding to it.
    /// </summary>
    public void OnTrigger(Action action)
    {
        this.triggerEvent = action;
    }
    public enum BattleSpellType
    {
        群体伤害,
        群体增益,

        单体伤害,
        单体增益,

        增益状态,
        减益状态,
    }
    public enum EffectPartType
    {
        Footer,
        Body,
        Header,
    }
    [Serializable]
    public class BattleBuff
    {
        public int Id;
        public string Name;
        public BattleSpell BattleSpell;
    }

}
