/*
 * Tweens a unit's model back to its stored original local position, and also serves as a coroutine
 * wait. A Unity coroutine that yields this object stays suspended while MoveNext returns true,
 * which lasts until the tween completes.
 */
using DG.Tweening;
using UnityEngine;

public class MoveBackBehaviour : MonoBehaviour, System.Collections.IEnumerator
{
    private bool _isReached;

    public void MoveTo(Assets.Scripts.视图.BattleItemViewModel unit)
    {
        var destination = unit.LocalOriginalPosition;
        Debug.LogFormat("{0} will move to {1}",unit.BattleUnitId,unit.LocalOriginalPosition);
        var distance = Mathf.Abs(unit.Binder.transform.localPosition.x - destination.x);
        var time = GetMoveSecond(unit.Binder.transform.localPosition, destination);
        unit.Binder.transform.DOLocalMove(destination, time).onComplete += () =>
        {
            // The flag is set before the component removes itself, so a waiting coroutine sees
            // MoveNext return false on its next check.
            _isReached = true;
            Destroy(this);
        };
    }

    private float GetMoveSecond(Vector3 from, Vector3 to)
    {
        // At 15 units per second the time is clamped to 0.2–0.5 s. For example, 6 units takes 0.4
        // s and 12 units takes 0.8 s, cut to 0.5.
        var speed = 15;
        var distance = Mathf.Abs(from.x - to.x);
        var second = distance / speed;
        if (second < 0.2)
        {
            second = 0.2f;
        }
        else if (second > 0.5)
        {
            second = 0.5f;
        }

        return second;
    }
    public bool MoveNext()
    {
        return !_isReached;
    }

    public void Reset()
    {

    }

    public object Current => null;
}
