using UnityEngine;



/// <summary>
/// Attached as a component but has no behaviour of its own.
/// </summary>
public class BattleReportPlayer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
