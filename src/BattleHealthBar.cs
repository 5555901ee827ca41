/*
 * Drives a health bar image: SetColor tints it, and SetValue sets its fill, which Unity clamps to
 * the range 0 to 1.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;

public class BattleHealthBar : MonoBehaviour
{
    public Image BarImage;

    public void SetColor(Color color)
    {
        BarImage.color = color;
    }

    public void SetValue(float v)
    {
        BarImage.fillAmount = v;
    }

}
