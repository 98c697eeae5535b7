/*
 * Declares a waveform log description that adds nothing to LogDescription, and an event point with
 * an index, with TriggerPoint as a subtype.
 */
using System;

using LogUtils.Base;

namespace LogUtils.DataSource.Logs.Waveform
{
	#region Log Description
	public class WaveformLogDescription : LogDescription
	{
		#region Object Creation
		public WaveformLogDescription()
		{ }
		#endregion
	}
	#endregion

	#region Event Description
	public class WaveformEventPoint
	{
		public int index;
	}

	public class TriggerPoint : WaveformEventPoint
	{
	}
	#endregion

}
