// Stand-in for the vendor's PICkitS library of the USB serial analyzer, which can't be had here.
// It behaves as an analyzer whose TX is wired back to its RX: what is sent is what comes back.
using System.Collections.Generic;

namespace PICkitS
{
	public static class Device
	{
		public static bool Initialize_PICkitSerial()
		{
			return true;
		}

		public static void Flash_LED1_For_2_Seconds()
		{
		}

		public static void Cleanup()
		{
			USART.queue.Clear();
		}

		public static void Reset_Control_Block()
		{
		}
	}

	public static class USART
	{
		internal static readonly Queue<byte> queue = new Queue<byte>();
		static int baud = 9600;

		public static bool Configure_PICkitSerial_For_USARTAsync()
		{
			return true;
		}

		public static bool Send_Data(byte length, ref byte[] data, ref string error)
		{
			for (int i = 0; i < length; i++)
				queue.Enqueue(data[i]);
			return true;
		}

		public static uint Retrieve_Data_Byte_Count()
		{
			return (uint)queue.Count;
		}

		public static bool Retrieve_Data(uint count, ref byte[] data)
		{
			for (int i = 0; i < count; i++)
				data[i] = queue.Dequeue();
			return true;
		}

		public static int Get_Baud_Rate()
		{
			return baud;
		}

		public static bool Set_Baud_Rate(ushort rate)
		{
			baud = rate;
			return true;
		}
	}
}
