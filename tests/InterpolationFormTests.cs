/*
 * Puts InterpolationForm through its protected input handlers and a short real message loop, then
 * reads its private fields by reflection. The tests check four things: ticking hands ordered
 * snapshots to the client and updates the title, keys toggle smoothing and set velocities, a mouse
 * drag pans the camera, and the wheel zooms it.
 */
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace InterpolationTest.Tests
{
    public class InterpolationFormTests
    {
        /// <summary>
        /// Subclass that exposes the protected On* handlers, so input can be injected without a
        /// real keyboard, mouse or focus.
        /// </summary>
        private class DrivenForm : InterpolationForm
        {
            public void Press(char key)
            {
                OnKeyPress(new KeyPressEventArgs(key));
            }

            public void Drag(int fromX, int fromY, int toX, int toY)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, fromX, fromY, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, toX, toY, 0));
                // A move with no button held after the release: the offset assertions later hold
                // only if this move no longer pans.
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, toX + 200, toY + 200, 0));
            }

            public void Wheel(int delta)
            {
                // A delta of 120 is one wheel notch.
                OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
            }
        }

        /// <summary>
        /// Looks up the field on InterpolationForm itself, because reflection on the DrivenForm
        /// subtype does not return the base type's private fields.
        /// </summary>
        private static object Field(InterpolationForm form, string name)
        {
            return typeof(InterpolationForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Pumps window messages for real elapsed seconds so that the form's timer can fire on this
        /// thread; the short sleep keeps the loop from spinning.
        /// </summary>
        private static void Run(double seconds)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void TickingFormHandsSnapshotsToClientAndShowsTitle()
        {
            using (InterpolationForm form = new InterpolationForm())
            {
                Assert.Equal("Interpolation Test App", form.Text);
                form.Show();
                // 1.5 s of pumping lets the form tick often enough for snapshots to reach the
                // client and for the title to change.
                Run(1.5);

                Assert.Equal("Interpolation latency = 100 ms | Time smoothing: yes", form.Text);
                ClientSim client = (ClientSim)Field(form, "clientSim");
                ServerSim server = (ServerSim)Field(form, "serverSim");
                Assert.False(client.firstSnapshot);
                Assert.NotEmpty(client.snapshots);
                for (int i = 1; i < client.snapshots.Count; i++)
                {
                    Assert.True(client.snapshots[i].m_time > client.snapshots[i - 1].m_time);
                }
                // Any snapshot whose countdown has reached zero must already be gone from the
                // server's list.
                Assert.All(server.snapshots, s => Assert.True(s.m_latencyTimer > 0.0));
            }
        }

        [Fact]
        public void KeysSetSmoothingAndVelocitiesMouseMovesCamera()
        {
            using (DrivenForm form = new DrivenForm())
            {
                form.Show();
                ClientSim client = (ClientSim)Field(form, "clientSim");
                ServerSim server = (ServerSim)Field(form, "serverSim");

                // Both 't' and 'T' toggle smoothing; each Run lets a tick refresh the title before
                // it is checked.
                form.Press('t');
                Run(0.1);
                Assert.EndsWith("Time smoothing: no", form.Text);
                form.Press('T');
                Run(0.1);
                Assert.EndsWith("Time smoothing: yes", form.Text);

                double[] speeds = { 0.0, 0.1, 0.5, 5.0 };
                for (int i = 0; i < speeds.Length; i++)
                {
                    // The digits '1' to '4' map to the speeds above and set the client and server
                    // Y velocities at once, with no tick needed.
                    form.Press((char)('1' + i));
                    Assert.Equal(speeds[i], client.localVel1.Y);
                    Assert.Equal(speeds[i], server.serverVel2.Y);
                }
                // The server velocity is made to differ first, so that 'a' copying the client
                // velocity onto the server is visible.
                server.serverVel2 = new Vector2D(1, 1);
                form.Press('a');
                Assert.Equal(client.localVel1.X, server.serverVel2.X);
                Assert.Equal(client.localVel1.Y, server.serverVel2.Y);

                // A drag of +50, -20 pixels at scale 100 gives -50/100 = -0.5 in X and -20/100 =
                // -0.2 in Y; X is negated, Y is not.
                form.Drag(100, 100, 150, 80);
                Vector2D offset = (Vector2D)Field(form, "cameraOffset");
                Assert.Equal(-0.5, offset.X, 9);
                Assert.Equal(-0.2, offset.Y, 9);

                form.Wheel(120);
                // One notch multiplies the scale by 1 + lines × 0.1; for example, 3 lines gives
                // 100 × 1.3 = 130.
                Assert.Equal(100 * (1 + SystemInformation.MouseWheelScrollLines * 0.1), (double)Field(form, "cameraScale"), 9);
            }
        }
    }
}
