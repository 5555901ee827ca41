using Animancer;
using Hope.Common.Meta.Model;
using UnityEngine;

using UnityEngine.Events;

/*

    完全角色部分模型
    

*/

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimancerComponent))]
public class CharacterModelPart : MonoBehaviour
{
    /// <summary>
    /// This field is protected and hidden from the inspector, so in practice it always comes from
    /// GetComponent in Awake.
    /// </summary>
    [HideInInspector]
    protected AnimancerComponent
        _Animancer;

    public ClipState.Transition _Attack;
    public ClipState.Transition _Damage;
    public ClipState.Transition _Idle;
    public ClipState.Transition _Walk;
    public ClipState.Transition _Die;


    // Initialisation.
    protected void Awake()
    {
        if (_Animancer == null)
            _Animancer = GetComponent<AnimancerComponent>();

        // Unlike CharacterModel, there is no null check here, so the component required by the
        // attribute has to be present.
        _Animancer.ActionOnDisable = AnimancerComponent.DisableAction.Pause;
    }

    /// <summary>Plays the <see cref="_Attack"/> animation.</summary>
    /// <remarks>Demonstrates completely custom behaviour using the returned <see cref="AnimancerState"/>.</remarks>
    public AnimancerState PlayAttack()
    {
        // Play the Attack animation and get the state controlling it.
        var state = _Animancer.Play(_Attack);
        // Start from the beginning in case it was already partially complete.
        state.Time = 0;
        // Make sure it has no other event listeners.
        state.Events.OnEnd = null;
        // Add a method to be called when the state ends (which will happen when the attack finishes).
        state.Events.OnEnd += () => { SwitchIdle(); };
        // Return the state in case something else wants to track it.
        return state;
    }

    /// <summary>
    /// The damage clip plays from the start, and when it ends it moves on to Die if die is true, or
    /// to Idle otherwise.
    /// </summary>
    public AnimancerState PlayerDamage(bool die)
    {
        // Play the Damage animation and get the state controlling it.
        var state = _Animancer.Play(_Damage);
        // Start from the beginning in case it was already partially complete.
        state.Time = 0;
        // Make sure it has no other event listeners.
        state.Events.OnEnd = null;
        // Add a method to be called when the state ends (which will happen when the damage animation finishes).
        state.Events.OnEnd += () =>
        {
            if (die)
            {
                SwitchDie();
            }
            else
            {
                SwitchIdle();
            }
        };
        // Return the state in case something else wants to track it.
        return state;
    }

    /// <summary>
    /// This version does not track walking state and never starts Idle by itself; callers have to
    /// start the first animation.
    /// </summary>
    public void SwitchIdle()
    {
        // Return quickly if the Idle animation is not assigned.
        if (_Idle == null)
            return;

        // The normal fade duration is designed to change Animancer's animation smoothly, but in some cases like 
        // this, it could take a while for the character to become fully animated again so we speed it up in 
        // proportion to remaining fade needed.
        var fadeduration = AnimancerPlayable.GetFadeOutDuration(0.25f);

        // The same fixed-speed fade as CharacterModel is used here, so Idle is reached in at most
        // 0.25 seconds.
        _Animancer.Play(_Idle, fadeduration, FadeMode.FixedSpeed);
    }

    /// <summary>Switches to the <see cref="_Die"/> animation, if not null.</summary>
    public AnimancerState SwitchDie()
    {
        if (_Die == null)
            return null;

        var fadeduration = AnimancerPlayable.GetFadeOutDuration(0.25f);
        return _Animancer.Play(_Die, fadeduration, FadeMode.FixedSpeed);
    }

    public void SwitchWalk()
    {
        _Animancer.Play(_Walk);
    }
}
