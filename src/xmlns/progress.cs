/*
 * Holds the single progress namespace URI constant, ending in /1.
 */
namespace CCCWrap.xmlns
{
	class progress
	{
		public const string PROGRESS = "http://www.renroto.com/schema/wrapper/progress/1";
	}
}
