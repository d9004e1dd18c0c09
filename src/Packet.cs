using System;

namespace CCCWrap
{
    public class Packet : ArrayBase
    {
		public const int Size = 36;
		public CCModel model;
		
		public Packet()
		{
			Data = new byte[Size];
		}
		
		public Packet( byte[] data )
		{
			Data = data;
		}
		
		public void CalcCheckSum()
		{
			int sum = 0;
			// Only bytes 0..29 are summed, and the low 8 bits go into byte 30. For example, a sum
			// of 0x1A3 stores 0xA3.
			for( int i = 0; i <= 29; i++ ) sum += Data[i];
			Data[30] = (byte)(sum & 0xFF);
		}

		public bool isHandshakeOK()
		{
			return Data[0]==0xEE && Data[1]==0xEE;
		}

		public bool isEnd()
		{
			return (Data[35] == 0xF9);
		}

		public bool isData()
		{
			return (Data[35] == 0xFA);
		}

		public override string ToString()
		{
			string s="";
			for( int i = 0; i < Packet.Size; i++ )
				s += Data[i].ToString("X2") + " ";
			return s;
		}

		public override bool Equals( object obj )
		{
			Packet packet = obj as Packet;
			if( packet == null )
				return false;
			
			// Only the first Size bytes are compared.
			for( int i = 0; i < Packet.Size; i++ ) {
				if( Data[i] != packet.Data[i] )
					return false;
			}

			return true;
		}

		public override int GetHashCode()
		{
			byte[] b = new byte[4];
			
			for (int i = 0; i < Packet.Size; i++)
			{
				b[i % 4] ^= Data[i];
			}
			
			return b[0]<<24 + b[1]<<16 + b[2]<<8 + b[3];
		}

		public void Clear()
		{
			Array.Clear( Data, 0, Packet.Size );
		}

		public void Copy( Packet dest )
		{
			Array.Copy( Data, dest.Data, Packet.Size );
		}

		public long BCD( int start, int size )
		{
			//size should be more than nibble
			long ret = 0;
			// start is a byte offset and size counts nibbles. Each nibble adds one decimal digit,
			// with earlier nibbles more significant, so nibbles 1, 2, 3 give 123.
			for( int i = start*2; i < start*2 + size; i++ ) {
				int val = Nibble( i );
				ret *= 10;
				ret += val;
			}
			
			return( ret );
		}

		//for BCD expression
		public void SetNibbleNumber( int start, int size, int data )
		{
			//size should be multiple of nibble = 4 bits
			for( int i = start+size-1; i >= start; i-- ) {
				byte val = (byte)(data & 0x0F);
				data >>= 4;//shift 4bit for nibble expression
				if( (i % 2) == 0 )
					val <<= 4;
				// The nibble is ORed into the byte, so the target bytes must be zero beforehand.
				// An even nibble index goes into the high half, as Nibble reads it.
				Data[i/2] |= val;
			}
		}

		public void SetShort( int start, long value )
		{
			// Big-endian order: 0x1234 is stored as 0x12, 0x34, and bits above 16 are dropped.
			Data[start] = (byte)(value >> 8);
			Data[start+1] = (byte)(value&0xFF);
		}

		public void SetLong( int start, long value )
		{
			Data[start] = (byte)(value >> 24);
			Data[start+1] = (byte)((value >> 16)&0xFF);
			Data[start+2] = (byte)((value >> 8)&0xFF);
			Data[start+3] = (byte)(value&0xFF);
		}
    }
}
