using Animancer;
using DG.Tweening;
using Doozy.Engine;
using Doozy.Engine.Soundy;
using Hope.Common.Code;
using Hope.Common.Meta.Model;
using UnityEngine;

using UnityEngine.Events;
/// <summary>
/// Both components are required because Awake falls back to GetComponent when no AnimancerComponent
/// is assigned in the inspector.
/// </summary>
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(AnimancerComponent))]
public class CharacterModel : MonoBehaviour
{
    public AnimancerComponent _Animancer;
    [SerializeField]
    protected ClipState.Transition _Attack;
    [SerializeField]
    protected ClipState.Transition _Damage;
    [SerializeField]
    protected ClipState.Transition _Idle;
    [SerializeField]
    protected ClipState.Transition _Walk;
    [SerializeField]
    protected ClipState.Transition _Die;

    public GameObject Weapon;
    
    [HideInInspector]
    public ModelObject ModelMeta;

    public bool IsWalking;

    // Initialisation.
    protected void Awake()
    {
        if (_Animancer == null)
            _Animancer = GetComponent<AnimancerComponent>();

        // Log a message if the AnimancerComponent wasn't found.
        if (_Animancer == null)
        {
            // Awake stops here without setting the disable action, and the Play calls later on
            // will still dereference the missing component.
            Debug.LogFormat("模型不完整 {0}", gameObject.name);
            return;
        }

        // Pausing on disable keeps the current animation time, so re-enabling the object resumes
        // the clip instead of resetting it.
        _Animancer.ActionOnDisable = AnimancerComponent.DisableAction.Pause;
    }

    private void Start()
    {
        // Runs in Start, after every Awake, so the component found in Awake is already available
        // when Idle first plays.
        SwitchIdle();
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
        // The sound depends on gender only when ModelMeta is set; otherwise the attack plays
        // without a sound.
        if (ModelMeta != null)
        {
            if (ModelMeta.Gender == GenderTypeCode.Male)
            {
                SoundyManager.Play("音效", "男攻击");
                return state;
            }

            if (ModelMeta.Gender == GenderTypeCode.Famale)
            {
                SoundyManager.Play("音效", "女攻击");
                return state;
            }

        }
        // Return the state in case something else wants to track it.
        return state;
    }

    public AnimancerState PlayDamage(bool die)
    {
        // Play the Damage animation and get the state controlling it.
        var state = _Animancer.Play(_Damage);
        // Start from the beginning in case it was already partially complete.
        state.Time = 0;
        // Make sure it has no other event listeners.
        state.Events.OnEnd = null;
        // Add a method to be called when the state ends (which will happen when the damage animation finishes).
        state.Events.OnEnd += () => {
            // The die flag is captured when the call is made, so it decides the follow-up
            // animation even though the end event fires later.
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

    public void SwitchIdle()
    {
        // Only play the Idle animation if it is assigned.
        if (_Idle != null)
        {
            // The normal fade duration is designed to change Animancer's animation smoothly, but in some cases like 
            // this, it could take a while for the character to become fully animated again so we speed it up in 
            // proportion to remaining fade needed.
            var fadeduration = AnimancerPlayable.GetFadeOutDuration(0.25f);

            // FixedSpeed fades at a constant rate, so a state that is already partly faded in
            // reaches full weight sooner than the full 0.25 seconds.
            _Animancer.Play(_Idle, fadeduration, FadeMode.FixedSpeed);
        }
        // IsWalking is cleared even when no Idle clip is assigned, so it shows the requested mode
        // rather than the playing clip.
        IsWalking = false;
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
        IsWalking = true;
        _Animancer.Play(_Walk);
    }

    // Event Receivers //

    private void OnEnd()
    {
    }

    public void SetRotation(Quaternion targetRotation, float deltaTime, float rotationSpeed)
    {
        // The slerp fraction is deltaTime times rotationSpeed; at 0.02 and 5 the model closes 10%
        // of the remaining angle each call, and a product of 1 or more snaps it straight to the
        // target.
        _Animancer.gameObject.transform.rotation = Quaternion.Slerp(_Animancer.gameObject.transform.rotation, targetRotation, deltaTime * rotationSpeed);
    }

    /// <summary>
    /// num is the heading in degrees around Y. In 2D mode the model also tilts up to 20 degrees on
    /// X and Z, and the tilt changes linearly across each 90 degree quadrant.
    /// </summary>
    public void SetAngle(float num, bool is2D = true)
    {
        var o = _Animancer.gameObject;
        Quaternion angle = new Quaternion();
        float x = 0, z = 0;
        if (is2D)
        {
            if (num >= 0 && num <= 90)
            {
                // Example: num 45 gives x = -10 and z = -10. At 0 the tilt is entirely -20 on X,
                // and at 90 it is entirely -20 on Z.
                x = -(1 - num / 90) * 20;
                z = -(num / 90) * 20;
            }
            else if (num > 90 && num <= 180)
            {
                x = (1 - (180 - num) / 90) * 20;
                z = -((180 - num) / 90) * 20;
            }
            else if (num > 180 && num <= 270)
            {
                x = (270 - num) / 90 * 20;
                z = (1 - (270 - num) / 90) * 20;
            }
            else if (num > 270 && num <= 360)
            {
                x = -(1 - (360 - num) / 90) * 20;
                z = (360 - num) / 90 * 20;
            }
        }
        // A heading outside 0 to 360, or any heading when is2D is false, leaves x and z at 0, so
        // only the Y rotation is applied.
        angle.eulerAngles = new Vector3(x, num, z);
        o.transform.rotation = angle;
    }
}
