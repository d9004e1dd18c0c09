/*
 * Holds the single lock namespace URI constant, ending in /1.
 */
namespace CCCWrap.xmlns
{
	class lockfile
	{
		public const string LOCK = "http://www.renroto.com/schema/wrapper/lock/1";
	}
}
