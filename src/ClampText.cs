/*
 * Each frame, pins the name label on screen over this object by projecting its world position
 * through the main camera.
 */
using Cinemachine;
using UnityEngine;
using UnityEngine.UI;

public class ClampText : MonoBehaviour
{
    public Text nameLable;
    public Image image;
    public CinemachineVirtualCamera cvc;
    private void Awake()
    {
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 t = transform.position;
        // Each axis is rounded to hundredths before projection, e.g. 1.23456 becomes 1.23.
        t.x = Mathf.Round(t.x * 100) / 100;
        t.y = Mathf.Round(t.y * 100) / 100;
        t.z = Mathf.Round(t.z * 100) / 100;

        var result = Camera.main.WorldToScreenPoint(t);
        // Screen depth is fixed at 50 rather than the projected camera distance.
        result.z = 50;
        nameLable.transform.position = result;
    }
}
