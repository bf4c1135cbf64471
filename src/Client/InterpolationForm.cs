/*
 * Runs both simulations in a window from a 1 ms timer. Each tick repaints, measures real elapsed
 * seconds, steps the server then the client, and hands over snapshots whose latency timer has run
 * out. The camera follows localPos1 plus a drag offset. Painting draws a grid, an origin marker,
 * localPos1 in red and localPos2 in green, filled while extrapolating. Mouse drag pans, the wheel
 * zooms, and keys change smoothing and velocities.
 */
using System;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;

namespace InterpolationTest
{
    public class InterpolationForm : Form
    {
 		private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components = null;

        private Stopwatch sw = new Stopwatch();

        private Random rnd = new Random();

        private Vector2D cameraPos       = new Vector2D(0,0);
        /// <summary>
        /// Pixels per world unit; at 100 each grid cell is 100 px wide.
        /// </summary>
        private double   cameraScale     = 100;
        private bool     mouseMove       = false;
        /// <summary>
        /// World-unit offset added to the followed point; clickPos holds the last mouse position in
        /// pixels.
        /// </summary>
        private Vector2D cameraOffset    = new Vector2D(0,0);
        private Vector2D clickPos        = new Vector2D(0,0);

        private ServerSim serverSim = new ServerSim();

        private ClientSim clientSim = new ClientSim();

        public InterpolationForm()
        {
            InitializeComponent();

            DoubleBuffered = true;

            // The container owns the timer, so Dispose releases it with the form.
            components = new System.ComponentModel.Container();

            timer1 = new System.Windows.Forms.Timer(this.components);
            
            this.timer1.Enabled = true;
            
            // Actual tick spacing varies, which is why each tick measures its elapsed time instead
            // of assuming 1 ms.
            this.timer1.Interval = 1;

            timer1.Tick += new EventHandler(update_Tick);

            sw.Start();
        }

        private void update_Tick(object sender, EventArgs e)
        {
            // Painting happens before this tick's step, so each frame shows the previous tick's
            // state.
            Refresh();

            // Restart makes each tick measure only the time since the previous one.
            double elapsed = sw.Elapsed.TotalMilliseconds / 1000;
            sw.Restart();

            serverSim.update(elapsed);
            // The client updates before this tick's snapshots are added, so interpolation uses
            // them from the next tick.
            clientSim.update(elapsed);

            // Only the front is checked: jitter can expire a later snapshot first, but it waits
            // behind the earlier one, keeping the ascending order ClientSim needs.
            while (serverSim.snapshots.Count > 0)
            {
                Snapshot snap = serverSim.snapshots[0];
                if (snap.m_latencyTimer <= 0.0)
                {
                    serverSim.snapshots.RemoveAt(0);
                    clientSim.addSnapshot(snap.m_time, snap.m_pos, snap.m_vel);
                }
                else
                {
                    break;
                }
            }

            cameraPos = clientSim.localPos1 + cameraOffset;

            Text = "Interpolation latency = " + (int)(serverSim.currentLag * 1000) + " ms | Time smoothing: " + ((clientSim.smoothTimerState)? "yes":"no");
        }

        /// <summary>
        /// Centres cameraPos in the window less 16 px per axis and flips Y so world +Y is up; in a
        /// 512 px window cameraPos maps to (248, 248).
        /// </summary>
        private Vector2D worldToScreen(Vector2D pos)
        {
            double sw = this.Width  - 16;
            double sh = this.Height  - 16;
            
            double hsw = sw * 0.5;
            double hsh = sh * 0.5;
            
            double x = (pos.X - cameraPos.X) * cameraScale + hsw;
            double y = -(pos.Y - cameraPos.Y) * cameraScale + hsh;

            return new Vector2D(x, y);
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            g.Clear(BackColor);

            {
                double range = 100;
                // Lines at each whole world unit from -100 to 100 on both axes; the 0.001 margin
                // keeps the +range line.
                for (double i = -range; i <= range + 0.001; i++)
                {
                    Vector2D v1 = worldToScreen(new Vector2D(i, -range));
                    Vector2D v2 = worldToScreen(new Vector2D(i, range));
                    g.DrawLine(Pens.Blue, (float)v1.X, (float)v1.Y, (float)v2.X, (float)v2.Y);

                    v1 = worldToScreen(new Vector2D(-range, i));
                    v2 = worldToScreen(new Vector2D(range, i));
                    g.DrawLine(Pens.Blue, (float)v1.X, (float)v1.Y, (float)v2.X, (float)v2.Y);
                }
            }

            {
                // SERVER
                Vector2D p = worldToScreen(new Vector2D(0,0));
                Rectangle r = new Rectangle((int)p.X - 8, (int)p.Y - 8, 16, 16);
                // Drawn at the world origin, not at serverPos2.
                g.DrawEllipse(Pens.Blue, r);
            }

            {
                // CLIENT REAL
                Vector2D p = worldToScreen(clientSim.localPos1);
                Rectangle r = new Rectangle((int)p.X - 4, (int)p.Y - 4, 8, 8);
                g.DrawEllipse(Pens.Red, r);
            }

            {
                // CLIENT ESTIMATION
                Vector2D p = worldToScreen(clientSim.localPos2);
                Rectangle r = new Rectangle((int)p.X - 4, (int)p.Y - 4, 8, 8);

                // Filled while the client extrapolates, outlined while it interpolates between
                // snapshots.
                if (clientSim.isExtrapolating)
                {
                    g.FillEllipse(Brushes.Green, r);
                }
                else
                {
                    g.DrawEllipse(Pens.Green, r);
                }
            }
        }

        private void InterpolationForm_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Delta comes in units of 120 per notch; one forward notch with 3 scroll lines gives
            // delta 3 and scales by 1.3, one backward notch by 0.7.
            double delta = (double)e.Delta * SystemInformation.MouseWheelScrollLines / 120;
            cameraScale *= 1 + delta * 0.1;
        }

        private void InterpolationForm_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == 'T' || e.KeyChar == 't') // TIME LERPING ON/OFF
            {
                clientSim.smoothTimerState = !clientSim.smoothTimerState;
            }
            else if (e.KeyChar == 'A' || e.KeyChar == 'a') // EXTRAPOLATION RESET
            {
                Console.WriteLine("Resetting server velocity");
                // Makes both points move alike again after arrow keys changed the server's
                // velocity.
                serverSim.serverVel2 = clientSim.localVel1;
            }
            else if (e.KeyChar == '1') // EXTRA - 0 m/s
            {
                // Each digit sets the same velocity on both sides, replacing any arrow-key
                // changes.
                clientSim.localVel1  = new Vector2D(0,    0);
                serverSim.serverVel2 = new Vector2D(0,    0);
            }
            else if (e.KeyChar == '2') // EXTRA - 0.1 m/s
            {
                clientSim.localVel1  = new Vector2D(0,  0.1);
                serverSim.serverVel2 = new Vector2D(0,  0.1);
            }
            else if (e.KeyChar == '3') // EXTRA - 0.5 m/s
            {
                clientSim.localVel1  = new Vector2D(0,  0.5);
                serverSim.serverVel2 = new Vector2D(0,  0.5);
            }
            else if (e.KeyChar == '4') // EXTRA - 5 m/s
            {
                clientSim.localVel1  = new Vector2D(0,    5);
                serverSim.serverVel2 = new Vector2D(0,    5);
            }
        }

        private void InterpolationForm_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mouseMove = true;
            clickPos = new Vector2D(e.X, e.Y);
        }

        private void InterpolationForm_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            mouseMove = false;
        }

        private void InterpolationForm_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (mouseMove == true)
            {
                // Pixel drag divided by scale gives world units; with Y flipped, a 50 px drag
                // right at scale 100 moves the offset 0.5 left so the scene follows the cursor.
                cameraOffset.X -= (e.X - clickPos.X) / cameraScale;
                cameraOffset.Y += (e.Y - clickPos.Y) / cameraScale;
                // Reset each move so the next delta is incremental.
                clickPos = new Vector2D(e.X, e.Y);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // InterpolationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 473);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(512, 512);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(512, 512);
            this.Name = "InterpolationForm";

            this.Text = "Interpolation Test App";   

            this.KeyPress += new KeyPressEventHandler(InterpolationForm_KeyPress);  
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(InterpolationForm_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(InterpolationForm_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(InterpolationForm_MouseUp);
            this.MouseWheel += new System.Windows.Forms.MouseEventHandler(InterpolationForm_MouseWheel);  
            this.ResumeLayout(false);
        }

        #endregion
    }
}
