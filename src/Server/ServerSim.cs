/*
 * Simulates the authoritative point. Arrow keys change its velocity, and position advances in
 * fixed 0.01 s steps. Every snapRate of simulated time, a snapshot is queued with a jittered
 * latency timer that counts down each step. PageUp and PageDown adjust lag within [0, 1] s, and
 * the form removes expired snapshots.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;

namespace InterpolationTest
{
    public class ServerSim
    {
        public Vector2D serverPos2 = new Vector2D(0.5, 0.0);
        public Vector2D serverVel2 = Settings.defaultVelocity;

        private Random rnd = new Random();

        private const double physicsStep = 0.01;

        private double snapAcc = 0.0;
        private uint   snapTickID = 0;

        public double currentLag = Settings.lag;

        private double physicsAcc = 0.0;

        public List<Snapshot> snapshots = new List<Snapshot>();

        public void update(double elapsed)
        {
            if (Keyboard.IsKeyDown(Key.Up))
            {
                // Holding an arrow key changes velocity by one unit per second.
                serverVel2.Y += elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Down))
            {
                serverVel2.Y -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Left))
            {
                serverVel2.X -= elapsed;
            }
            if (Keyboard.IsKeyDown(Key.Right))
            {
                serverVel2.X += elapsed;
            }

            physicsAcc += elapsed;
            // Leftover time carries over: 0.025 s runs two steps and keeps 0.005.
            while (physicsAcc >= physicsStep)
            {
                physicsAcc -= physicsStep;

                serverPos2 += serverVel2 * physicsStep;

                snapAcc += physicsStep;
                if (snapAcc >= Settings.snapRate)
                {
                    snapAcc -= Settings.snapRate;

                    Snapshot snap = new Snapshot();
                    // Stamped from the tick count, giving exact multiples 0, 0.1, 0.2 instead of
                    // summed time.
                    snap.m_time = (snapTickID * Settings.snapRate);
                    snap.m_pos  = serverPos2;
                    snap.m_vel  = serverVel2;

                    // Delay between 0.95 and about 1.05 times currentLag; 0.1 s lag gives 0.095 to
                    // 0.105 s.
                    snap.m_latencyTimer = currentLag * (0.95 + 0.1026 * rnd.NextDouble());
                    snapshots.Add(snap);

                    snapTickID++;
                }

                for (int i = 0; i < snapshots.Count; i++)
                {
                    // Every queued snapshot, including one just added, counts down each step and
                    // stops at zero.
                    snapshots[i].m_latencyTimer = Math.Max(snapshots[i].m_latencyTimer - physicsStep, 0.0);
                }
            }

            if (Keyboard.IsKeyDown(Key.PageUp))
            {
                currentLag = Math.Min(currentLag + elapsed, 1.0);
            }
            if (Keyboard.IsKeyDown(Key.PageDown))
            {
                currentLag = Math.Max(currentLag - elapsed, 0.0);
            }
        }
    }
}
