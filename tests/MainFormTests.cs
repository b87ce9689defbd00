/*
 * xUnit tests that show a real MainForm, set its controls, then pump messages so the load handler
 * and timer run before reading the log. The PICkitS USART here queues every sent byte for
 * receiving, so each send comes back as a received line.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SerialTerminal
{
	public class MainFormTests
	{
		// Shows the form as the program does, drives it, lets the timer tick, and returns the log.
		static string Run(Action<MainForm> drive)
		{
			MainForm form = new MainForm();
			form.Show();
			drive(form);
			// No message loop runs, so DoEvents delivers Load and Tick; 30 rounds of 20 ms give
			// about 600 ms, roughly six 100 ms ticks.
			for (int i = 0; i < 30; i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			string log = form.log.Text;
			form.Close();
			return log;
		}

		static void Send(MainForm form, string text)
		{
			form.sendBox.Text = text;
			form.sendButton.PerformClick();
		}

		[Fact]
		public void ConnectsOnStart()
		{
			string baud = null;
			string log = Run(f => baud = f.baudBox.Text);
			Assert.Contains("correctly configured for USART Async", log);
			Assert.Equal(PICkitS.USART.Get_Baud_Rate().ToString(), baud);
		}

		[Fact]
		public void SendsAndReceivesLines()
		{
			// With hideCrLf off, the terminator appears as <CR><LF> markers after each echoed
			// line.
			Assert.Contains("one<CR><LF>\ntwo<CR><LF>\n", Run(f => { Send(f, "one"); Send(f, "two"); }));
			string log = Run(f => { f.hideCrLf.Checked = true; Send(f, "three"); });
			Assert.Contains("three\n", log);
			Assert.DoesNotContain("<CR>", log);
			// Removing echo drops the looped-back line, so the sent text never appears.
			Assert.DoesNotContain("four", Run(f => { f.removeEcho.Checked = true; Send(f, "four"); }));
		}

		[Fact]
		public void SetsBaudRate()
		{
			Assert.Contains("Baud rate: 19200", Run(f => { f.baudBox.Text = "19200"; f.baudButton.PerformClick(); }));
			Assert.Contains("Error setting baud rate", Run(f => { f.baudBox.Text = "fast"; f.baudButton.PerformClick(); }));
		}

		[Fact]
		public void ReleasesAnalyzerOnClose()
		{
			MainForm form = new MainForm();
			form.Show();
			Send(form, "pending");
			// Close runs CleanUp without any tick, so the unread bytes must be discarded.
			form.Close();
			Assert.Equal(0u, PICkitS.USART.Retrieve_Data_Byte_Count());
		}

		[Fact]
		public void ReportsTooMuchData()
		{
			Assert.Contains("Too many data", Run(f => Send(f, new string('x', 256))));
			string log = Run(f => { Send(f, new string('x', 200)); Send(f, new string('y', 200)); });
			Assert.Contains("Too many data to receive.", log);
			// After the receive error, the second 200-character line must still arrive intact.
			Assert.Contains(new string('y', 200) + "<CR><LF>", log);
			Assert.DoesNotContain("<CR><LF>", Run(f => Send(f, "5 \u20ac")));
		}
	}
}
