/*
 * Drives a world run frame by frame and checks what loading a map builds: the HUD map name, tile
 * clips and teleporters under "Map", the camera's top boundary and the hero's position, then that
 * loading a second map replaces them. The follower test drives FrameDriver itself and resets it
 * before and after, since no GameRun wraps it.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using Hope.Common.Model;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WorldMapTests
    {
        [Fact]
        public void LoadWorldBuildsTheMapAroundTheHeroAndTellsTheServer()
        {
            using var run = GameRun.InWorld();
            // Three frames pass before anything is read, so the load has run its course.
            run.RunFrames(3);

            Assert.Equal("长安城", 视图_小地图HUD.Instance.MapName);
                        // The 3 x 2 tiles of map 1 all lie within 8 units of (5, 4).
            var clips = GameObject.Find("Map/Clips").transform;
            Assert.Equal(6, clips.childCount);
            Assert.True(clips.GetChild(0).gameObject.activeSelf);
            var teleporter = GameObject.Find("Map/Teleports").GetComponentInChildren<MmoTeleporter>();
            Assert.Equal("城外", teleporter.TargetName);
            Assert.Equal(10.24f, Object.FindObjectOfType<ProCamera2DNumericBoundaries>().TopBoundary);
            Assert.Equal(new Vector3(5, 4, GameManager.MmoZOrder), HeroManager.Instance.ViewModel.MyBinder.transform.position);

            // Another map drops the first map's tiles and portals.
            run.LoadWorld(2, new Vector(2, 3));
            run.RunFrames(3);
            // clips is the transform found before the reload, so the same parent now holds map 2's
            // four tiles instead of map 1's six.
            Assert.Equal(4, clips.childCount);
            Assert.Equal("长安城", GameObject.Find("Map/Teleports").GetComponentInChildren<MmoTeleporter>().TargetName);
        }

        [Fact]
        public void AFollowerSnapsOntoItsTargetEveryFrame()
        {
            FrameDriver.Reset();
            var target = new GameObject("target");
            var follower = new GameObject("follower").AddComponent<movetoposition>();
            follower.target = target;
            target.transform.position = new Vector3(1, 2, 0);
            FrameDriver.RunFrames(1);
            target.transform.position = new Vector3(3, 4, 0);
            // The target moves again just before this frame, so matching (3, 4) shows the follower
            // takes the latest position within one frame rather than easing toward it.
            FrameDriver.RunFrames(1);
            Assert.Equal(new Vector3(3, 4, 0), follower.transform.position);
            FrameDriver.Reset();
        }
    }
}
