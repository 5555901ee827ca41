/*
 * Response component with no data members. When invoked, it only writes an info log line saying
 * that entering the game succeeded.
 */
using Hope.Common.Meta;
using Hope.Common.Model;
using Hope.Common.Protocol;
using Hope.Components;
using Hope.Components.Responses;
using Hope.Common.Meta.Model;
using UnityEngine;
using UnityEngine.SceneManagement;
using Vector3 = UnityEngine.Vector3;

namespace Components.Responses
{
    public class EnterGame : ResponseComponent
    {
        public override void Invoke()
        {
            GameLog.Info("EnterGame success");
           
            
        }
    }
}
