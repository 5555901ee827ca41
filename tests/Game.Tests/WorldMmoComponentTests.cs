/*
 * Sets up MmoItem by hand and checks that following a leader sets its path destination to the
 * leader's position after one frame. xUnit builds and disposes the class for each test, so
 * FrameDriver is reset around every test.
 */
using System;
using Components.Mmo.Scripts;
using Pathfinding;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>World components with no caller in the program, set up as a prefab would hold them.</summary>
    public class WorldMmoComponentTests : IDisposable
    {
        public WorldMmoComponentTests()
        {
            FrameDriver.Reset();
        }

        public void Dispose()
        {
            FrameDriver.Reset();
        }

        [Fact]
        public void TheLegacyUnitSteersTowardTheTargetItFollows()
        {
            var unit = new GameObject("unit");
            // Unity defers Awake on an inactive object, so the added components start only after
            // Model is assigned.
            unit.SetActive(false);
            unit.AddComponent<Seeker>();
            var item = unit.AddComponent<MmoItem>();
            item.Model = new GameObject("model");
            unit.SetActive(true);
            var leader = new GameObject("leader").transform;
            leader.position = new Vector3(3, 2, 0);

            item.StartFollowUp(leader);
            FrameDriver.RunFrames(1);
            Assert.Equal(leader.position, item.mmoPath.destination);
        }
    }
}
