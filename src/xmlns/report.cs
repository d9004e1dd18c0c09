/*
 * Holds report namespace URIs under the same four names as command, giving each command URI a
 * report counterpart.
 */
namespace CCCWrap.xmlns
{
	class report
	{
		public const string GET_STATE = "http://www.renroto.com/schema/wrapper/report/getstate/1";
		public const string GET_DATA = "http://www.renroto.com/schema/wrapper/report/getdata/1";
		public const string ERASE_DATA = "http://www.renroto.com/schema/wrapper/report/erasedata/1";
		public const string SET_CONFIG = "http://www.renroto.com/schema/wrapper/report/setconfig/1";
	}
}
