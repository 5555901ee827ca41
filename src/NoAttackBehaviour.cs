/*
 * Single-unit behaviour with no attack; its pre-action finishes immediately.
 */
using UnityEngine;

public class NoAttackBehaviour : BattleSingleUnitBehaviour
{
    public override void PreAction()
    {
        SetPreActionDone(0);
    }
}
