using Assets.Scripts.视图;
using UnityEngine;

/// <summary>
/// Battle unit in the scene: its model box and the view model it shows.
/// </summary>
public class BattleItemBinder : MonoBehaviour
{
    public CharacterModelBox ModelBox;
    public BattleItemViewModel ViewModel;
}
