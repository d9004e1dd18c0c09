/*
 * Holds the single cancel namespace URI constant, ending in /1.
 */
namespace CCCWrap.xmlns
{
	class cancel
	{
		public const string CANCEL = "http://www.renroto.com/schema/wrapper/cancel/1";
	}
}
