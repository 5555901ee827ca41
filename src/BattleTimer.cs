/*
 * Shows a second-by-second countdown in a UIView. StartTimer resets the count and shows the view,
 * and a coroutine lowers the count once per second. The view hides when the count reaches zero, on
 * StopTimer, or when a BattleEndMessage arrives while the component is enabled.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Doozy.Engine.UI;
using Doozy.Engine;

public class BattleTimer : MonoBehaviour
{
    public static BattleTimer Instance;
    public Text _Text;
    public UIView _View;
    int second;
    void Awake()
    {
        Instance = this;
    }

    void OnEnable()
    {
        Message.AddListener<BattleEndMessage>(OnMMEvent);
    }
    void OnDisable()
    {
        Message.RemoveListener<BattleEndMessage>(OnMMEvent);
    }

    void OnMMEvent(BattleEndMessage obj)
    {
        StopTimer();
    }

    /// <summary>
    /// Stopping first cancels any running countdown, since StopAllCoroutines ends every coroutine
    /// on this behaviour. StartTimer(3) shows 3, then 2, 1 and 0 a second apart before hiding; a
    /// value of 0 or less hides at once.
    /// </summary>
    public void StartTimer(int second)
    {
        StopTimer();
        this.second = second;
        UpdateUi();
        _View.Show(true);
        StartCoroutine(CountDown());
    }

    public void StopTimer()
    {
        Debug.LogFormat("--- stop timer");
        StopAllCoroutines();
        _View.Hide(true);
    }

    IEnumerator CountDown()
    {
        while (second > 0)
        {
            yield return new WaitForSeconds(1);
            second--;
            UpdateUi();
        }
        StopTimer();
    }

    void UpdateUi()
    {
        _Text.text = second.ToString();
    }
}
