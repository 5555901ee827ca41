/*
 * Extends the AILerp path follower to drive a character model: each movement step turns the model
 * toward its direction of travel and switches between walk and idle animations. SetDestination
 * re-enables movement and computes a path synchronously; reaching the target stops movement and
 * idles the model, then invokes OnTargetReachedAction.
 */
using System;
using Pathfinding;
using UnityEngine;

namespace Components.Player.Scripts
{
    public class MmoPath:AILerp
    {
        CharacterModelBox modelBox;
        float height = 0;
        public Action OnTargetReachedAction;

        public override void OnTargetReached()
        {

            // Stops before the callback, so a handler that sets a new destination moves on to it.
            StopMove();
            OnTargetReachedAction?.Invoke();
        }

        protected override void Start()
        {
            base.Start();
            modelBox=GetComponent<CharacterModelBox>();
        }

        /// <summary>
        /// SetDestination clears isStopped again but does not restore canSearch.
        /// </summary>
        public void StopMove()
        {
            canSearch = false;
            isStopped = true;
            if (modelBox != null&&modelBox.Model!=null)
            {
                modelBox.Model.SwitchIdle();
            }
        }
        
        Vector3 targetPosition;
        
        /// <summary>
        /// Faces the model along the step's x/y displacement and ignores z. It walks only while
        /// canMove is set and the step is non-zero; otherwise it returns to idle and keeps its last
        /// angle.
        /// </summary>
        protected override Vector3 CalculateNextPosition (out Vector3 direction, float deltaTime)
        {
          
            var res=base.CalculateNextPosition(out direction,deltaTime);
            if (modelBox.Model != null)
            {
                var forward = (res - transform.position);
                forward.z = 0;
                var degree =FindDegree(forward.x,forward.y);
                if (canMove&&forward!=Vector3.zero) // 设置了目标点出发、未到达时，把速度方向面向目标点
                {
                    modelBox.Model.SetAngle(degree, true);
                    if (!modelBox.Model.IsWalking) modelBox.Model.SwitchWalk();
                }
                else //到达或未设置。保持原来的朝向
                {
                    if(modelBox.Model.IsWalking)modelBox.Model.SwitchIdle();
                }
            }
           return res;
        }
        /// <summary>
        /// 设置目标点
        /// </summary>
        public void SetDestination(Vector3 p)
        {
            targetPosition = p;
            canMove = true;
            isStopped = false;
            // BlockUntilCalculated makes the path ready before this method returns.
            seeker.StartPath(transform.position,p).BlockUntilCalculated();
        }

        /// <summary>
        /// Atan2 takes x first, so angles run clockwise from +y: (1,0) gives 90, (0,-1) gives 180,
        /// and (-1,0) gives -90, which becomes 270.
        /// </summary>
        public static float FindDegree(float x, float y)
        {
            float degree = (float)(Mathf.Atan2(x, y) / Math.PI * 180);
            if(degree < 0)
            {
                degree += 360;
            }
            return degree;
        }

    }
}
