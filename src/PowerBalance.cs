/*
 * Decodes a balance byte: 0xFF marks it invalid, otherwise bit 7 picks the side.
 */
using System;

namespace CCCWrap
{
	public class PowerBalance
	{
		public String Side { get; private set; }
		public int Ratio { get; private set; }
		public Boolean Valid { get; private set; }
		
		public PowerBalance( int value )
		{
			if( value == 0xff ) {
				Valid = false;
				return;
			}
			
			Valid = true;
			// For example 0x85 gives right with ratio 5.
			Side = ( ((value&0x80) == 0)? "left" : "right" );
			Ratio = (value & 0x7f);
		}
	}
}
