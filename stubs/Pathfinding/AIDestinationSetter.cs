// Stand-in for the A* Pathfinding Project's Pathfinding.AIDestinationSetter, with the game's StartMoveDistance (path-finding library stand-in).
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Each frame, while target is set, steers the AILerp on its object: farther from the target
    /// than StartMoveDistance, the AI goes on (isStopped off) towards the target's position; within
    /// it, the AI halts (isStopped on), so a follower keeps that distance behind its leader.
    /// </summary>
    public class AIDestinationSetter : MonoBehaviour
    {
        public Transform target;
        public float StartMoveDistance;

        private AILerp ai;

        private void Update()
        {
            if (ai == null)
            {
                ai = GetComponent<AILerp>();
            }
            if (target == null || ai == null)
            {
                return;
            }
            if (Vector3.Distance(ai.transform.position, target.position) > StartMoveDistance)
            {
                ai.isStopped = false;
                ai.destination = target.position;
            }
            else
            {
                ai.isStopped = true;
            }
        }
    }
}
