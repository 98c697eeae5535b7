/*
 * Holds waveform event points keyed by each point's index. Trigger returns the first point whose
 * exact type is TriggerPoint, or null if there is none. Append merges in another set, shifting its
 * indices by a sample offset.
 */
using RALDARA.Types;

namespace LogUtils.DataSource.Logs.Waveform
{
    public class EventPoints
    {
        // Public Datatypes
        public SortedListDup<int, WaveformEventPoint> points;
        public TriggerPoint Trigger
        {
            get
            {
                TriggerPoint ret = null;
                for (int i = 0; i < points.Count; i++)
                {
                    if (points[i].GetType() == typeof(TriggerPoint))
					{
						ret = (TriggerPoint)points[i];
						break;
					}
                }
                return ret;
            }
        }

        public void Append(EventPoints new_points, int offset)
        {
            for (int i = 0; i < new_points.points.Count; i++)
            {
                WaveformEventPoint old = new_points.points[i];
                // Shifts the point objects in place, so the passed set changes too, while trigger
                // points keep their index. For example, offset 100 moves index 5 to 105.
                if(old.GetType() != typeof(TriggerPoint))
                    old.index += offset;
                points.Add(old.index, old);
            }
        }

        // Constructors
        public EventPoints()
        {
            points = new SortedListDup<int, WaveformEventPoint>();
        }
    }
}
