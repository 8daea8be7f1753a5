/*
 * Builds Phulera through Play and checks the start: the village log line, the active scene, a "₹
 * 50" text, and the player's position and facing by the bus stop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bihar.Tests
{
    public class StartTests
    {
        [Fact]
        public void PhuleraBuildsWithThePlayerAtTheBusStopAndFiftyRupees()
        {
            using var play = new Play();
            play.Frames(1f);
            Assert.Contains("[Village] houses placed", play.Log);
            Assert.Equal("Phulera", SceneManager.GetActiveScene().name);
            // Texts is a sequence of whole strings, so one shown text must be exactly "₹ 50".
            Assert.Contains("₹ 50", play.Texts);
            Assert.Equal(26.5f, play.At.x, 1);
            Assert.Equal(5f, play.At.z, 1);
            Assert.InRange(play.At.y, -0.05f, 0.05f);
            Assert.Equal(320f, play.Player.transform.eulerAngles.y, 0);
        }
    }
}
