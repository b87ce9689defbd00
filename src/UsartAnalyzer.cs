using System;
using System.Text;

namespace SerialTerminal
{
	class UsartAnalyzer
	{
		MainForm form;
		string lastTxString = null;
		string receiveText = "";

		public readonly string lineTerminator = "\r\n";

		public UsartAnalyzer(MainForm form) 
		{
			this.form = form;
		}

		public bool Init() 
		{
			if (PICkitS.Device.Initialize_PICkitSerial())
			{
				form.PrintInfo("PICkit Serial Analyzer inicialized");

				if (PICkitS.USART.Configure_PICkitSerial_For_USARTAsync()) 
				{
					form.PrintInfo("PICkit Serial correctly configured for USART Async");
					PICkitS.Device.Flash_LED1_For_2_Seconds();
					return true;
				}
				else 
				{
					form.PrintError("Error configuring PICkit Serial for USART Async");
				}
			}
			else 
			{
				form.PrintError("Error initializing PICkit Serial");
			}

			return false;
		}

		public void CleanUp() 
		{
			PICkitS.Device.Cleanup();
		}

		public string ReceiveData() 
		{
			uint dataByteCount = 0;
			byte[] data = new byte[256];
			string text = null;

			System.Array.Clear(data, 0, data.Length);
			
			dataByteCount = PICkitS.USART.Retrieve_Data_Byte_Count();
		
			if (dataByteCount > 0) 
			{
				// Retrieve_Data writes into this fixed 256-byte array, so a larger pending count
				// is reported and read 256 bytes at a time, the rest on the next polls.
				if (dataByteCount > data.Length) //not enough room in data buffer
				{
					form.PrintError("Too many data to receive.");
					dataByteCount = (uint)data.Length;
				}
				{

					StringBuilder strb = new StringBuilder((int)dataByteCount);

					if (PICkitS.USART.Retrieve_Data(dataByteCount, ref data)) 
					{

						for (int i = 0; i < dataByteCount; i++) 
						{
							// Each byte maps to the char with the same code (0-255), one char per
							// byte.
							strb.Append(Convert.ToChar(data[i])); 
						}

						text = strb.ToString();

					}
					else
					{						
						form.PrintError("Error receiving data!");
						PICkitS.Device.Reset_Control_Block();
					}
				}
			}

			return text;
		}

		//Retrieves all incoming data and appends it to the receive buffer,
		//optionally removing the echo of the last Tx string.
		//Then we look for a terminator (\r\n) to deliver the first available Rx line received (buffering + line detection).
		public string ReceiveLine(bool removeEcho)
		{
			string line = null;

			string s = ReceiveData();
			if (s != null)
			{
				receiveText += s;
			}

			//check if first line is echo of what we sent (optional)
			if (removeEcho && lastTxString != null && receiveText.StartsWith(lastTxString))
			{
				// Echo is stripped only when the buffer starts with the last sent text; partial
				// echo split across reads is left in place.
				receiveText = receiveText.Substring(lastTxString.Length);
				lastTxString = null;
			}

			//check if we have a complete line
			int lineend = receiveText.IndexOf(lineTerminator);
			if (lineend >= 0)
			{
				// The returned line keeps its CR LF; text after the first terminator stays
				// buffered, so one call hands out at most one line even if several arrived.
				line = receiveText.Substring(0, lineend + lineTerminator.Length);
				receiveText = receiveText.Substring(lineend + lineTerminator.Length);
			}

			return line;
		}

		public bool TransmitData(string data) 
		{
			lastTxString = data;

			int length = data.Length;
            if (length > 255)
				throw new ArgumentException("Too many data");
			byte[] dataBuffer = new byte[length];

			// The byte counter is safe only because length was capped at 255 above.
			for (byte i = 0; i < data.Length; i++) 
			{
                // Convert.ToByte throws OverflowException for any char above 255, so only Latin-1
                // text can be sent.
                dataBuffer[i] = Convert.ToByte(data[i]); 
			}

			return TransmitData(dataBuffer);
		}

		public bool TransmitData(byte[] data) 
		{

			string errorString = "";
			bool bSuccess = false;

            if (data.Length > 255)
                throw new ArgumentException("Too many data");
            byte length = (byte)data.Length;

			
			if (PICkitS.USART.Send_Data(length, ref data, ref errorString)) 
			{
				bSuccess = true; //USART.Send_Data returns false if some error occurs
			}
			else
			{
				form.PrintError("Error sending data");
				PICkitS.Device.Reset_Control_Block();
			}

			return bSuccess;
		}

		public int GetBaud() 
		{
			int result = PICkitS.USART.Get_Baud_Rate();

			if (result <= 0)
				form.PrintError("Error retrieving baud rate");

			return result;
		}

		public bool SetBaud(int baud) 
		{
			// Set_Baud_Rate takes 16 bits, so rates outside 0-65535 are refused instead of wrapped.
			return baud >= 0 && baud <= ushort.MaxValue && PICkitS.USART.Set_Baud_Rate((ushort)baud);
		}
		

		public static string ConvertToText(string data, bool hide)
		{
			if (hide)
			{
				// LF is replaced before CR, so CR LF shows as "<CR><LF>".
				data = data.Replace("\n", "");
				data = data.Replace("\r", "");
			}
			else
			{
				data = data.Replace("\n", "<LF>");
				data = data.Replace("\r", "<CR>");
			}
			return data;
		}
	}

}
