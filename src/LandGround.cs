/*
 * A component with empty Start and Update and no state.
 */
using Hope.Common;
using UnityEngine;
using Vector = Hope.Common.Model.Vector;

public class LandGround : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
