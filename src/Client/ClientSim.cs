/*
 * Rebuilds a moving point on the client from timestamped snapshots. addSnapshot stores each one
 * and passes its time to setTargetTime, which keeps a ring of recent display-minus-snapshot gaps
 * and may move targetTime. update advances both clocks, optionally eases displayTime toward
 * targetTime and prunes old snapshots. It then interpolates localPos2 and localVel2 between the
 * pair around displayTime, or extrapolates from the newest snapshot; localPos1 moves only by
 * localVel1. findSnapshot checks adjacent pairs only, so snapshots must arrive in ascending time.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace InterpolationTest
{
    public class ClientSim
    {
        public bool isExtrapolating = false;
        public double displayTime = 0.0;
        public bool firstSnapshot = true;
        public bool smoothTimerState = true;
        public Vector2D localPos1 = new Vector2D(0,0);
        public Vector2D localVel1 = Settings.defaultVelocity;
        public Vector2D localPos2 = new Vector2D(0,0);
        public Vector2D localVel2 = Settings.defaultVelocity;

        public List<Snapshot> snapshots = new List<Snapshot>();

        public double[] differenceTime = new double[Settings.sampleAmount];
        public int      differenceIndex;

        public double   targetTime;
        public DateTime targetSetTime;

        /// <summary>
        /// Runs while no pair brackets displayTime and is reset on interpolation; after
        /// extrapolationTime seconds it forces setTargetTime to retarget.
        /// </summary>
        Stopwatch extrapolationStopwatch = new Stopwatch();

        /// <summary>
        /// Returns the first index i with snapshots[i].m_time &lt;= t &lt;= snapshots[i+1].m_time,
        /// or -1 when none matches or fewer than two exist; times 0.0, 0.1, 0.2 with t = 0.15 give
        /// 1.
        /// </summary>
        private int findSnapshot(double t)
        {
            for (int i = 0; i < snapshots.Count - 1; i++)
            {
                Snapshot s1 = snapshots[i];
                Snapshot s2 = snapshots[i + 1];

                if (t >= s1.m_time && t <= s2.m_time)
                {
                    return i;
                }
            }
            return -1;
        }

        public void addSnapshot(double snapTime, Vector2D pos, Vector2D vel)
        {
            if (firstSnapshot == true)
            {
                firstSnapshot = false;

                // The first snapshot starts playback timeOffset behind it: stamp 0.0 with the
                // default 0.2 gives displayTime -0.2.
                displayTime = snapTime - Settings.timeOffset;
                targetTime = displayTime;

                localPos2 = pos;
                localVel2 = vel;
            }

            Snapshot snap = new Snapshot();
            snap.m_time = snapTime;
            snap.m_pos  = pos;
            snap.m_vel  = vel;

            snapshots.Add(snap);

            setTargetTime(snapTime);
        }

        public void setTargetTime(double snapTime)
        {
            // Slots not yet written stay zero, so the average is diluted until sampleAmount
            // snapshots have arrived.
            differenceTime[differenceIndex] = displayTime - snapTime;
            if (differenceIndex == Settings.sampleAmount - 1)
            {
                differenceIndex = 0;
            }
            else
            {
                differenceIndex++;
            }

            double maxDifference = 0.0;
            double sumDifference = 0.0;
            for (int i = 0; i < Settings.sampleAmount; i++)
            {
                maxDifference = Math.Max(maxDifference, Math.Abs(differenceTime[i]));
                sumDifference += differenceTime[i];
            }

            double avrDifference        = sumDifference / Settings.sampleAmount;
            // Distance of the largest gap magnitude from timeOffset: a largest gap of 0.25 gives
            // 0.05, above the default reactDifference of 0.02.
            double maxDifferenceCorrected = Math.Abs(maxDifference - Settings.timeOffset);

            System.Diagnostics.Debug.WriteLine("avrDifference: "       + avrDifference);
            System.Diagnostics.Debug.WriteLine("maxDifferenceCorrected: "       + maxDifferenceCorrected);

            if (extrapolationStopwatch.Elapsed.TotalSeconds >= Settings.extrapolationTime || maxDifferenceCorrected > Settings.reactDifference)
            {
                // An average gap of -0.2 with timeOffset 0.2 leaves targetTime equal to
                // displayTime; an average of -0.15 puts it 0.05 earlier.
                targetTime = (displayTime - avrDifference) - Settings.timeOffset;
                System.Diagnostics.Debug.WriteLine("setTargetTime: SET");
            }
        }

        /// <summary>
        /// Frame-rate independent blend where f is the share of distance left after one second: f =
        /// 0.1 and dt = 0.5 move about 68% of the way, and two such steps leave the same 10% as one
        /// step of 1.0.
        /// </summary>
        public double lerpDT(double a, double b, double f, double dt)
        {
            double dtx = 1.0 - Math.Pow(f, dt);
            return a * (1.0 - dtx) + b * dtx;
        }

        public void update(double elapsed)
        {
            displayTime += elapsed;
            targetTime += elapsed;

            localPos1 += localVel1 * elapsed;
            localPos2 += localVel2 * elapsed;

            if (smoothTimerState)
            {
                displayTime = lerpDT(displayTime, targetTime, 0.1, elapsed);
            }

            while (snapshots.Count > 0)
            {
                Snapshot snap = snapshots[0];
                // Keeps snapshots within one second before displayTime; stops at the first kept
                // one, relying on ascending order.
                if (snap.m_time < displayTime - 1.0)
                {
                    snapshots.RemoveAt(0);
                }
                else
                {
                    break;
                }
            }

            int ss = findSnapshot(displayTime);

            if (ss == -1)
            {
                isExtrapolating = true;
                // Start on a running stopwatch keeps counting, so time accumulates across
                // consecutive extrapolating frames.
                extrapolationStopwatch.Start();

                if (snapshots.Count > 0)
                {
                    Snapshot snap = snapshots[snapshots.Count - 1];

                    // st is negative when displayTime precedes the only snapshot, as just after
                    // the first one arrives, so the position is projected backwards.
                    double st = displayTime - snap.m_time;
                    localPos2 = snap.m_pos + snap.m_vel * st;
                }
            }
            else
            {
                isExtrapolating = false;
                extrapolationStopwatch.Reset();
                
                Snapshot snap1 = snapshots[ss];
                Snapshot snap2 = snapshots[ss + 1];

                // Fraction between the pair, clamped to [0, 1]: stamps 1.0 and 1.1 with
                // displayTime 1.03 give 0.3.
                double f = (displayTime - snap1.m_time) / (snap2.m_time - snap1.m_time);
                f = Math.Max(f, 0.0);
                f = Math.Min(f, 1.0);

                localPos2 = snap1.m_pos + (snap2.m_pos - snap1.m_pos) * f;
                localVel2 = snap1.m_vel + (snap2.m_vel - snap1.m_vel) * f;
            }
        }
    }
}
