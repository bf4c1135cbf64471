/*
 * Drives a ServerSim with explicit update steps and feeds key messages straight into the
 * application's message filters. The tests check three things: snapshot timing, positions and
 * latency countdowns; that held arrow keys change velocity; and that held PageUp and PageDown
 * change the lag within its bounds. The assembly attribute runs every test in this assembly one at
 * a time.
 */
using System;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterpolationTest.Tests
{
    public class ServerSimTests
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP   = 0x101;

        /// <summary>
        /// Builds a key message with the key code in WParam and no window handle, and passes it
        /// through the registered message filters as if the window system had delivered it.
        /// </summary>
        private static void SendKey(int msg, Keys key)
        {
            Message m = Message.Create(IntPtr.Zero, msg, (IntPtr)(int)key, IntPtr.Zero);
            Application.FilterMessage(ref m);
        }

        [Fact]
        public void EmitsSnapshotsEverySnapRateWithLatencyCountingDown()
        {
            ServerSim server = new ServerSim();
            while (server.snapshots.Count == 0)
            {
                server.update(0.01);
            }
            Snapshot first = server.snapshots[0];
            Assert.Equal(server.serverPos2.Y, first.m_pos.Y);
            // The first countdown lies between lag × 0.95 and lag × 1.0526, less the 0.01 s step
            // that may already have elapsed.
            Assert.InRange(first.m_latencyTimer, Settings.lag * 0.95 - 0.01, Settings.lag * 1.0526 - 0.01);

            // One large step still emits every snapshot due within it: five in all, at 0,
            // snapRate, …, 4 × snapRate.
            server.update(0.45);

            Assert.Equal(5, server.snapshots.Count);
            for (int i = 0; i < server.snapshots.Count; i++)
            {
                Assert.Equal(i * Settings.snapRate, server.snapshots[i].m_time, 9);
                Assert.Equal(Settings.defaultVelocity.Y, server.snapshots[i].m_vel.Y);
                if (i > 0)
                {
                    double moved = server.snapshots[i].m_pos.Y - server.snapshots[i - 1].m_pos.Y;
                    Assert.Equal(Settings.defaultVelocity.Y * Settings.snapRate, moved, 9);
                }
            }
            // A countdown that has run out reads exactly zero, not a negative value, while the
            // snapshot stays in the list.
            Assert.Equal(0.0, first.m_latencyTimer);
            Assert.True(server.snapshots[4].m_latencyTimer > 0.0);
        }

        [Fact]
        public void HeldKeysSteerVelocityAndLatency()
        {
            ServerSim server = new ServerSim();
            server.update(0.0); // the first update installs the stand-in's message filter

            SendKey(WM_KEYDOWN, Keys.Up);
            SendKey(WM_KEYDOWN, Keys.Right);
            // Holding Up and Right for 0.5 s raises each component by 0.5, at a rate of 1 per
            // second: X goes from 0 to 0.5 and Y from the default to 1.0; the update after release
            // leaves them unchanged.
            server.update(0.5);
            SendKey(WM_KEYUP, Keys.Up);
            SendKey(WM_KEYUP, Keys.Right);
            server.update(0.5);
            Assert.Equal(0.5, server.serverVel2.X, 9);
            Assert.Equal(1.0, server.serverVel2.Y, 9);

            SendKey(WM_KEYDOWN, Keys.Down);
            SendKey(WM_KEYDOWN, Keys.Left);
            // Down and Left held for 0.5 s undo that change, bringing X back to 0 and Y back to
            // 0.5.
            server.update(0.5);
            SendKey(WM_KEYUP, Keys.Down);
            SendKey(WM_KEYUP, Keys.Left);
            Assert.Equal(0.0, server.serverVel2.X, 9);
            Assert.Equal(0.5, server.serverVel2.Y, 9);

            SendKey(WM_KEYDOWN, Keys.PageUp);
            server.update(0.5);
            Assert.Equal(Settings.lag + 0.5, server.currentLag, 9);
            // Another second of PageUp would pass 1.0, so the lag is held at 1.0.
            server.update(1.0);
            SendKey(WM_KEYUP, Keys.PageUp);
            Assert.Equal(1.0, server.currentLag);

            SendKey(WM_KEYDOWN, Keys.PageDown);
            // Two seconds of PageDown would take the lag below zero, so it stops at 0.
            server.update(2.0);
            SendKey(WM_KEYUP, Keys.PageDown);
            Assert.Equal(0.0, server.currentLag);
        }
    }
}
