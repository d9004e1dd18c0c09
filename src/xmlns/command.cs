/*
 * Holds four command namespace URIs, each matching a same-named report constant except for the
 * command/report path segment.
 */
namespace CCCWrap.xmlns
{
	class command
	{
		public const string GET_STATE = "http://www.renroto.com/schema/wrapper/command/getstate/1";
		public const string GET_DATA = "http://www.renroto.com/schema/wrapper/command/getdata/1";
		public const string ERASE_DATA = "http://www.renroto.com/schema/wrapper/command/erasedata/1";
		public const string SET_CONFIG = "http://www.renroto.com/schema/wrapper/command/setconfig/1";
	}
}
