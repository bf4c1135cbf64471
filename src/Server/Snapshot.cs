/*
 * One server sample: stamp, position, velocity and remaining delivery delay.
 */
namespace InterpolationTest
{
    public class Snapshot
    {
        public double m_time;
        public Vector2D m_pos;
        public Vector2D m_vel;

        public double m_latencyTimer;
    }
}
