/*
 * Holds a few integer and long fields as a plain container with no behavior.
 */
namespace CCCWrap {
	public class SampleDataSub {
		public int SampleRate;
		public int Speed;
		public int HRM;
		public int CAD;
		public long AltitudeData;
		public int Unit;
	}
}
