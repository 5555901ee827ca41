// Stand-in for the A* Pathfinding Project's Pathfinding.AILerp (path-finding library stand-in).
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>
    /// Moves its object along the last path its Seeker calculated, at speed units per second, each
    /// frame while canMove and not isStopped. When canSearch is on and destination is set (finite)
    /// and differs from the last one searched for, it asks the Seeker for a new path. On arriving
    /// at the end of a path it calls OnTargetReached once. Rotation is not simulated.
    /// </summary>
    [RequireComponent(typeof(Seeker))]
    public class AILerp : MonoBehaviour
    {
        public float speed = 3f;
        public bool enableRotation = true;
        public bool canMove = true;
        public bool canSearch = true;
        public bool isStopped;

        protected Seeker seeker;

        private List<Vector3> path;
        private int segment;
        private bool reachedEnd;
        private Vector3 destinationValue = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
        private Vector3 searchedDestination = new Vector3(float.NaN, float.NaN, float.NaN);

        // Where the AI should go; infinite components mean nowhere.
        public Vector3 destination
        {
            get { return destinationValue; }
            set { destinationValue = value; }
        }

        // Distance left along the current path; infinity when there is none.
        public float remainingDistance
        {
            get
            {
                if (path == null)
                {
                    return float.PositiveInfinity;
                }
                Vector3 at = transform.position;
                float d = 0f;
                for (int i = segment + 1; i < path.Count; i++)
                {
                    d += Vector3.Distance(at, path[i]);
                    at = path[i];
                }
                return d;
            }
        }

        protected virtual void Awake()
        {
            seeker = GetComponent<Seeker>();
            if (seeker == null)
            {
                seeker = gameObject.AddComponent<Seeker>();
            }
            seeker.pathCallback += OnPathComplete;
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
            if (seeker != null)
            {
                seeker.pathCallback -= OnPathComplete;
            }
        }

        public virtual void OnTargetReached()
        {
        }

        // Puts the object at newPosition; with clearPath the current path is dropped.
        public void Teleport(Vector3 newPosition, bool clearPath = true)
        {
            if (clearPath)
            {
                path = null;
                reachedEnd = false;
                searchedDestination = new Vector3(float.NaN, float.NaN, float.NaN);
            }
            transform.position = newPosition;
        }

        private void OnPathComplete(Path p)
        {
            path = p.vectorPath;
            segment = 0;
            reachedEnd = false;
        }

        private void Update()
        {
            if (canSearch && IsFinite(destinationValue) && destinationValue != searchedDestination)
            {
                searchedDestination = destinationValue;
                seeker.StartPath(transform.position, destinationValue);
            }
            if (canMove)
            {
                transform.position = CalculateNextPosition(out Vector3 direction, isStopped ? 0f : Time.deltaTime);
            }
        }

        // The position after moving speed * deltaTime along the path, and the direction of travel
        // (zero when there is no path or the end was reached).
        protected virtual Vector3 CalculateNextPosition(out Vector3 direction, float deltaTime)
        {
            direction = Vector3.zero;
            Vector3 position = transform.position;
            if (path == null || path.Count == 0)
            {
                return position;
            }
            float step = speed * deltaTime;
            while (segment + 1 < path.Count)
            {
                Vector3 next = path[segment + 1];
                Vector3 toNext = next - position;
                float distance = toNext.magnitude;
                if (distance > 0f)
                {
                    direction = toNext / distance;
                }
                if (step < distance)
                {
                    return position + direction * step;
                }
                step -= distance;
                position = next;
                segment++;
            }
            if (!reachedEnd)
            {
                reachedEnd = true;
                OnTargetReached();
            }
            return position;
        }

        private static bool IsFinite(Vector3 v)
        {
            return float.IsFinite(v.x) && float.IsFinite(v.y) && float.IsFinite(v.z);
        }
    }
}
