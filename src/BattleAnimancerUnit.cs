/*
 * Drives one battle unit's idle, attack and hit animations through Animancer, and also serves as a
 * coroutine wait handle. Attack rebuilds the attack clip's events. The first event makes the
 * target play its hit animation, spawns an effect prefab at the target and opens a one-second
 * magic window; the second event only logs. When the attack ends, the unit fades back to idle. A
 * coroutine that yields on the returned unit keeps waiting while the attack is active or the magic
 * window is open.
 */
using System.Collections;
using UnityEngine;
using Animancer;
using System;
using UnityEngine.AddressableAssets;

public class BattleAnimancerUnit : MonoBehaviour, IEnumerator
{
    [SerializeField] private AnimancerComponent _Animancer;
    [SerializeField] protected ClipState.Transition _Idle;
    [SerializeField] protected ClipState.Transition _Attack;
    [SerializeField] protected ClipState.Transition _Attacked;
    /// <summary>
    /// Normalized time of the first hit event. It defaults to 0.38 and is replaced in Awake by the
    /// attack clip's first configured event.
    /// </summary>
    private float firstEventNormalizedTime = 0.38f;
    private bool _IsActive = false;
    private bool _IsMagicActive = false;

    public void Awake()
    {
        if (_Animancer == null)
        {
            _Animancer = GetComponent<AnimancerComponent>();
        }

        // Without an idle clip, Awake stops here, so neither the attack end callback nor the first
        // event time is set.
        if (_Idle.Clip == null)
        {
            return;
        }

        _Animancer.Play(_Idle);
        _Attack.Events.Sequence.OnEnd = OnEnd;
        Debug.LogFormat($"the end time is {_Attack.MaximumDuration}");
        if (_Attack.Events.Sequence.Count >= 1)
            this.firstEventNormalizedTime = _Attack.Events.Sequence[0].normalizedTime;
    }

    private void OnHitBall1(BattleAnimancerUnit target)
    {
        var time = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffff");
        Debug.LogFormat("on hit ball 1 : {0}", time);

        Addressables.LoadAssetAsync<GameObject>("特效/Pillar Blast/ArcanePillarBlast.prefab").Completed += (obj) =>
        {
            GameLog.Info("effect rotation is {0}", obj.Result.transform.rotation);
            var effect = obj.Result;
            var effectGo = UnityEngine.Object.Instantiate<GameObject>(effect
                , target.gameObject.transform.position, effect.transform.rotation);
            var effectComponent = effectGo.GetComponent<BattleEffect>();
            };
        // Starts the one-second window that keeps MoveNext returning true after the attack itself
        // may have ended.
        this.StartCoroutine(CountDown());
        target.Attacked();
    }

    private void OnHitBall2()
    {
        var time = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffff");
        Debug.LogFormat("on hit ball 2 : {0}", time);
    }


    public BattleAnimancerUnit Attack(BattleAnimancerUnit target)
    {
        _IsActive = true;
        _IsMagicActive = true;
        //play the first key event
        string startTime = System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffff");
        Debug.LogFormat("attack start at: {0}", startTime);
        var lastFrame = 0.8f;
        // Places the second event 1.5 seconds into the attack. A 3-second clip gives 0.5; a
        // 1-second clip gives 1.5, which is above 1, so it falls back to 0.8.
        lastFrame = 1.5f / _Attack.MaximumDuration;
        if (lastFrame > 1 || lastFrame < 0)
            lastFrame = 0.8f;
        Debug.LogFormat("attck change the first time to {0}", this.firstEventNormalizedTime);
        Debug.LogFormat("attck change the second time to {0}", lastFrame);
        // Clearing stops events from piling up across repeated attacks. It also drops the
        // configured events, which is why Awake caches the first event's time beforehand.
        _Attack.Events.Sequence.RemoveAll();
        _Attack.Events.Sequence.Add(new AnimancerEvent(firstEventNormalizedTime, () => { OnHitBall1(target); }));
        _Attack.Events.Sequence.Add(new AnimancerEvent(lastFrame, () => { OnHitBall2(); }));
        // Setting Time to 0 restarts the clip from the beginning even if it is already playing.
        _Animancer.Play(_Attack).Time = 0;
        return this;
    }


    public void Attacked()
    {
        // The hit animation returns to idle through OnAttackedEnd when it finishes.
        _Animancer.Play(_Attacked).Events.OnEnd = OnAttackedEnd;
    }

    public void OnAttackedEnd()
    {
        var fadeTime = AnimancerPlayable.GetFadeOutDuration();
        Debug.LogFormat("fade duration is {0}", fadeTime);
        _Animancer.Play(_Idle);
    }

    private void OnEnd()
    {
        _IsActive = false;
        var fadeTime = AnimancerPlayable.GetFadeOutDuration();
        Debug.LogFormat("attack end at: {0},{1}", System.DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss:ffff"), fadeTime);
        // Fades back to idle at fixed speed over the default fade-out duration.
        _Animancer.Play(_Idle, fadeTime, FadeMode.FixedSpeed);
    }

    private IEnumerator CountDown()
    {
        yield return new WaitForSeconds(1);
        {
            _IsMagicActive = false;
        }
    }

    public object Current => null;

    public bool MoveNext()
    {
        // Returns false only once the attack has ended and the one-second magic window has closed.
        if (!_IsActive && !_IsMagicActive)
            return false;
        return true;
    }

    public void Reset()
    {
    }
}
