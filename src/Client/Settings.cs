/*
 * Shared tuning values in seconds: snapshot interval, client delay of two intervals, gap sample
 * count, retarget thresholds, simulated lag and start velocity.
 */
namespace InterpolationTest
{
    public class Settings
    {
        public static double snapRate = 0.1;
        public static double timeOffset = snapRate * 2.0;
        public static int    sampleAmount = 10;

        public static double extrapolationTime = 0.1;
        public static double reactDifference = 0.02;

        public static double lag = 0.1;

        public static Vector2D defaultVelocity = new Vector2D(0, 0.5);
    }
}
