/*
 * Drives a ClientSim directly: each test adds snapshots (time, position, velocity), advances it
 * with update(seconds), and checks interpolation versus extrapolation, which snapshots are kept,
 * and how displayTime and targetTime move.
 */
using Xunit;

namespace InterpolationTest.Tests
{
    public class ClientSimTests
    {
        [Fact]
        public void InterpolatesBetweenSnapshotsExtrapolatesPastThemAndDropsOldOnes()
        {
            ClientSim client = new ClientSim();
            // Smoothing is switched off so that the positions checked below depend only on the
            // update steps.
            client.smoothTimerState = false;
            client.addSnapshot(1.0, new Vector2D(0, 0.0), new Vector2D(0, 1));
            client.addSnapshot(1.1, new Vector2D(0, 0.1), new Vector2D(0, 1));

            // Display time starts at 1.0 minus timeOffset, which is 0.8, and this step moves it to
            // 1.05, halfway between the snapshots: Y is halfway between 0 and 0.1, so 0.05.
            client.update(0.25);
            Assert.False(client.isExtrapolating);
            Assert.Equal(0.05, client.localPos2.Y, 9);

            // Display time 1.2 is past the last snapshot at 1.1, so the position runs on at
            // velocity 1 for 0.1 s: 0.1 + 0.1 = 0.2.
            client.update(0.15);
            Assert.True(client.isExtrapolating);
            Assert.Equal(0.2, client.localPos2.Y, 9);

            // At display time 2.05, only the newest snapshot survives.
            client.update(0.85);
            Assert.Single(client.snapshots);
            Assert.Equal(1.1, client.snapshots[0].m_time);
        }

        [Fact]
        public void DriftPastReactDifferenceMovesTargetTimeAndSmoothingFollowsIt()
        {
            ClientSim client = new ClientSim();
            client.addSnapshot(1.0, new Vector2D(0, 0), new Vector2D(0, 0));
            Assert.Equal(1.0 - Settings.timeOffset, client.displayTime, 9);

            // Display minus snap time is 0.8 - 1.01 = -0.21, within reactDifference, so the target
            // stays put.
            client.addSnapshot(1.01, new Vector2D(0, 0), new Vector2D(0, 0));
            Assert.Equal(client.displayTime, client.targetTime);

            // display - snap times -0.2, -0.21, -0.3: the largest strays 0.1 from timeOffset, their average over the 10 samples is -0.071
            client.addSnapshot(1.1, new Vector2D(0, 0), new Vector2D(0, 0));
            Assert.Equal(0.8 + 0.071 - Settings.timeOffset, client.targetTime, 9);

            client.update(0.5);
            // With smoothing on, after 0.5 s display time has moved toward the target but sits
            // strictly above it and below the unsmoothed 0.8 + 0.5 = 1.3.
            Assert.InRange(client.displayTime, client.targetTime + 0.01, 1.3 - 0.01);
        }

        [Fact]
        public void ExtrapolatingPastExtrapolationTimeRetargetsOnTheNextSnapshot()
        {
            ClientSim client = new ClientSim();
            client.smoothTimerState = false;
            client.addSnapshot(1.0, new Vector2D(0, 0), new Vector2D(0, 0));
            // There is a single snapshot, and at display time 0.85 the client is already
            // extrapolating.
            client.update(0.05);
            Assert.True(client.isExtrapolating);
            // Real wall-clock time passes here while no simulated time is added, so the
            // extrapolation length is measured from a clock.
            System.Threading.Thread.Sleep(150);
            client.update(0.0);

            // display - snap time is -0.2 again, within reactDifference; only the 0.15 s of extrapolation retargets
            client.addSnapshot(1.05, new Vector2D(0, 0), new Vector2D(0, 0));
            Assert.Equal(0.85 + 0.04 - Settings.timeOffset, client.targetTime, 9);
        }
    }
}
