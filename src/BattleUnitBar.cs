/*
 * Sets the fill amount of the HP and MP bar images, from 0 for empty to 1 for full.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleUnitBar : MonoBehaviour
{
    //血条
    public Image HpImage;
    //蓝条
    public Image MpImage;

    public void SetHp(float v)
    {
        HpImage.fillAmount = v;
    }
    
    public void SetMp(float v)
    {
        MpImage.fillAmount = v;
    }
}
