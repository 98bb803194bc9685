/*
 * Each Update turns the move since the previous position into a per-second sample, keeps the
 * latest samples in a queue with a running sum, and publishes their mean as Value. The first
 * Update after creation or Reset only records the position.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;

namespace Ixtarex.VSS
{
    /// <summary>
    /// Velocity of a moving point, averaged over the last AverageFrameCount frames.
    /// </summary>
    public class VssVelocity
    {
        private readonly Queue<Vector3> m_samples = new Queue<Vector3>();
        private Vector3 m_sum;
        private Vector3 m_lastPosition;
        private bool m_hasPosition;

        public int AverageFrameCount { get; set; } = 5;

        public Vector3 Value { get; private set; }

        public void Reset()
        {
            m_samples.Clear();
            m_sum = default(Vector3);
            m_hasPosition = false;
            Value = default(Vector3);
        }

        public void Update(Vector3 position, Time deltaTime)
        {
            float seconds = deltaTime.Seconds;
            // A zero or negative frame time adds no sample but still updates the stored position.
            if (m_hasPosition && seconds > 0f)
            {
                Vector3 sample = (position - m_lastPosition) / seconds;
                m_samples.Enqueue(sample);
                m_sum += sample;
                // A count of zero or less still keeps one sample, so Value becomes the latest
                // sample; lowering AverageFrameCount trims the surplus on the next sample.
                while (m_samples.Count > Math.Max(1, AverageFrameCount))
                {
                    m_sum -= m_samples.Dequeue();
                }
                // E.g. samples (2,0,0) and (4,0,0) give a sum of (6,0,0) and a Value of (3,0,0).
                Value = m_sum / m_samples.Count;
            }

            m_lastPosition = position;
            m_hasPosition = true;
        }
    }
}
