/*
 * Inspector data for a teleport point: an id plus the from and target names.
 */
using UnityEngine;

public class MmoTeleporter : MonoBehaviour
{
    public int TeleportId;
    public string FromName;
    public string TargetName;
}
