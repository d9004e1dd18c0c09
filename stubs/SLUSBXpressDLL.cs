// Stand-in for the USBXpress driver and the bike computer behind it, which can't be had here.
// It plays one device whose memory is the text file named by the environment variable
// USBXPRESS_DEVICE: one 36-byte packet a line as hex bytes, the settings packet first, then the
// records, each a header packet and its data packets (0xFA in byte 35). With no such file there
// are no devices.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace USBXpress
{
	internal static class SLUSBXpressDLL
	{
		const int Size = 36;
		const int ReadTimedOut = 0x0D;

		static string file;
		static List<byte[]> memory = new List<byte[]>();
		static readonly Queue<byte[]> queue = new Queue<byte[]>();
		static uint baudRate = 115200;

		static string DeviceFile()
		{
			string f = Environment.GetEnvironmentVariable( "USBXPRESS_DEVICE" );
			return ( f != null && File.Exists( f ) ) ? f : null;
		}

		public static int SI_GetNumDevices( ref uint count )
		{
			count = ( DeviceFile() == null ) ? 0u : 1u;
			return 0;
		}

		public static int SI_GetProductString( uint device, StringBuilder product, int flags )
		{
			product.Clear().Append( "8887" );
			return 0;
		}

		public static int SI_GetDLLVersion( ref uint high, ref uint low )
		{
			high = 1;
			low = 0;
			return 0;
		}

		public static int SI_GetDriverVersion( ref uint high, ref uint low )
		{
			high = 1;
			low = 0;
			return 0;
		}

		public static int SI_Open( uint device, ref IntPtr handle )
		{
			file = DeviceFile();
			memory = File.ReadAllLines( file ).Select( l => l.Trim() )
				.Where( l => l != "" && !l.StartsWith( "#" ) ).Select( Parse ).ToList();
			handle = new IntPtr( 1 );
			return 0;
		}

		static byte[] Parse( string line )
		{
			var p = new byte[Size];
			string[] bytes = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
			for( int i = 0; i < bytes.Length; i++ ) p[i] = Convert.ToByte( bytes[i], 16 );
			return p;
		}

		static void Save()
		{
			File.WriteAllLines( file, memory.Select( p => string.Join( " ", p.Select( b => b.ToString( "X2" ) ) ) ) );
		}

		public static int SI_Close( IntPtr handle )
		{
			return 0;
		}

		public static int SI_SetBaudRate( IntPtr handle, uint rate )
		{
			baudRate = rate;
			return 0;
		}

		public static int SI_SetTimeouts( uint readTimeout, uint writeTimeout )
		{
			return 0;
		}

		public static int SI_FlushBuffers( IntPtr handle, byte tx, byte rx )
		{
			queue.Clear();
			return 0;
		}

		public static int SI_CheckRXQueue( IntPtr handle, ref uint size, ref uint status )
		{
			size = (uint)( queue.Count * Size );
			status = ( queue.Count == 0 ) ? 0u : 2u;
			return 0;
		}

		/// <summary>Gives the next queued packet, taking the time 36 bytes take at the baud rate.</summary>
		public static int SI_Read( IntPtr handle, byte[] buffer, uint toRead, ref uint read, IntPtr overlapped )
		{
			Thread.Sleep( TimeSpan.FromSeconds( Size * 10.0 / baudRate ) );
			read = 0;
			if( queue.Count == 0 ) return ReadTimedOut;
			Array.Copy( queue.Dequeue(), buffer, Size );
			read = Size;
			return 0;
		}

		/// <summary>Takes one request and queues the device's answer.</summary>
		public static int SI_Write( IntPtr handle, byte[] buffer, uint toWrite, ref uint written, IntPtr overlapped )
		{
			var p = (byte[])buffer.Clone();
			written = toWrite;
			if( p[0] == 0xEE && p[1] == 0xEE ) {
				var reply = new byte[Size];
				reply[0] = reply[1] = 0xEE;
				queue.Enqueue( reply );
			} else if( p[34] == 0xEE && p[35] == 0xEE ) {
				// RunCount counts the header packets, TrackCount the data packets.
				var settings = (byte[])memory[0].Clone();
				int headers = memory.Skip( 1 ).Count( m => m[35] != 0xFA );
				int samples = memory.Count - 1 - headers;
				settings[27] = (byte)( headers >> 8 );
				settings[28] = (byte)headers;
				settings[29] = (byte)( samples >> 8 );
				settings[30] = (byte)samples;
				settings[34] = settings[35] = 0xEE;
				queue.Enqueue( settings );
			} else if( p[0] == 0x08 && p[1] == 0x08 && p[2] == 0xAA && p[3] == 0xAA ) {
				foreach( byte[] m in memory.Skip( 1 ) ) queue.Enqueue( m );
				var end = new byte[Size];
				end[35] = 0xF9;
				queue.Enqueue( end );
			} else if( p[35] == 0xFD ) {
				Erase( ( p[33] << 8 ) | p[34] );
				queue.Enqueue( p );
			} else if( p[0] == 'W' && p[1] == 'R' ) {
				int sum = 0;
				for( int i = 0; i <= 29; i++ ) sum += p[i];
				if( (byte)sum == p[30] ) {
					// Bytes 2 to 27 are the settings' bytes 0 to 25; the model type stays.
					Array.Copy( p, 2, memory[0], 0, 26 );
					Save();
					p[35] = 0xFF;
				}
				queue.Enqueue( p );
			} else if( p[35] == 0xF9 ) {
				queue.Clear();
			}
			return 0;
		}

		/// <summary>Erases the record of that number, counted from 1, or all of them for 0xFFFF.</summary>
		static void Erase( int number )
		{
			var kept = new List<byte[]> { memory[0] };
			int record = 0;
			foreach( byte[] m in memory.Skip( 1 ) ) {
				if( m[35] != 0xFA ) record++;
				if( number != 0xFFFF && record != number ) kept.Add( m );
			}
			memory = kept;
			Save();
		}
	}
}
