/*
 * Holds what a repository write produced: the segments in the order they were added, and an
 * optional digest that stays null until a task sets it.
 */
using System.Collections.Generic;

using DORLERIA.Streams.Data;

namespace DORLERIA.Streams.IO 
{
    /// <summary>
    /// result structure composition class for repository write operations.
    /// </summary>
    public class RepositoryWriteResult 
    {
        public List<SegmentData> Segments { get; }
        public byte[] Digest { get; set; }

        public RepositoryWriteResult() {
            Segments = new List<SegmentData>();
        }

        public void AddSegment(SegmentData argument) {
            Segments.Add(argument);
        }
    }
}
