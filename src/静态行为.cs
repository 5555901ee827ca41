/// <summary>
/// Calls UpdateUnit, then marks the behaviour done at once, with no animation.
/// </summary>
public class 静态行为 : BattleClientBehaviour
{
    public override void PreAction()
    {
        UpdateUnit();

        SetBehaviourDone();
    }
}
