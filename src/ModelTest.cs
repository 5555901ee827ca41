/*
 * Plays a test sequence between two animated units. CampA attacks CampB, then CampB attacks CampA,
 * and each step yields what Attack returns before the next one starts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ModelTest : MonoBehaviour
{
    public BattleAnimancerUnit CampA;
    public BattleAnimancerUnit CampB;
    public Transform BladeContainer;


    readonly List<BattleAnimancerUnit> _animationList = new List<BattleAnimancerUnit>();

    public void PlaySequence()
    {
        // Stopping running coroutines and clearing the list first lets a repeated call restart
        // from the first attack instead of running two sequences.
        StopAllCoroutines();
        _animationList.Clear();
        _animationList.Add(CampA);
        _animationList.Add(CampB);
        StartCoroutine(CoroutineAnimationSequence());
    }

    IEnumerator CoroutineAnimationSequence()
    {
        foreach (var info in _animationList)
        {
            if (info == CampA)
            {
                yield return info.Attack(CampB);
            }
            else
            {
                yield return info.Attack(CampA);
            }
        }
    }

    public void TestPlay()
    {
    }
}
