/*
 * Reads USB device and library information through SLUSBXpressDLL: a device count on each
 * construction, and DLL and driver versions once into static instances.
 */
using System;

namespace USBXpress
{
	internal class Devices
	{
		public readonly UInt32 count;
		
		public Devices()
		{
			SLUSBXpressDLL.SI_GetNumDevices( ref count );
		}
	}

	internal class DLLVersion
	{
		public readonly UInt32 high;
		public readonly UInt32 low;
		
		//singleton
		public static readonly DLLVersion instance = new DLLVersion();
		private DLLVersion()
		{
			high = 0;
			low = 0;
			SLUSBXpressDLL.SI_GetDLLVersion( ref high, ref low );
		}
	}

	internal class DriverVersion
	{
		public readonly UInt32 high;
		public readonly UInt32 low;
		public readonly int ret;
		
		//singleton
		public static readonly DriverVersion instance = new DriverVersion();
		/// <summary>
		/// Only the driver query keeps the call's return value, in ret.
		/// </summary>
		private DriverVersion()
		{
			high = 0;
			low = 0;
			ret = SLUSBXpressDLL.SI_GetDriverVersion( ref high, ref low );
		}
	}
}
