/*
 * A Windows Forms terminal that sends typed lines through a UsartAnalyzer, polls it for received
 * lines every 100 ms and appends them to a colored log. On Load the analyzer is initialized, and
 * only if that succeeds is the baud box filled and polling started, so a failed Init leaves the
 * form idle. On close the timer stops before CleanUp, so no tick reaches a released analyzer. A
 * send that throws ArgumentException or OverflowException is reported in red instead of crashing
 * the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SerialTerminal
{
	class MainForm : Form
	{
		UsartAnalyzer analyzer;
		/// <summary>
		/// The Windows Forms timer ticks on the UI thread, so TimerTick may update controls
		/// directly.
		/// </summary>
		Timer timer = new Timer();
		internal RichTextBox log = new RichTextBox();
		internal TextBox sendBox = new TextBox();
		internal Button sendButton = new Button();
		internal CheckBox removeEcho = new CheckBox();
		internal CheckBox hideCrLf = new CheckBox();
		internal TextBox baudBox = new TextBox();
		internal Button baudButton = new Button();

		public MainForm()
		{
			Text = "SerialTerminal";
			ClientSize = new Size(640, 400);
			analyzer = new UsartAnalyzer(this);

			sendBox.Width = 300;
			sendButton.Text = "Send";
			removeEcho.Text = "Remove echo";
			hideCrLf.Text = "Hide CR/LF";
			baudButton.Text = "Set baud";
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.Dock = DockStyle.Top;
			panel.AutoSize = true;
			panel.Controls.AddRange(new Control[] { sendBox, sendButton, removeEcho, hideCrLf, baudBox, baudButton });
			log.ReadOnly = true;
			log.Dock = DockStyle.Fill;
			// The log is added before the panel so the Top panel is docked first and the Fill log
			// gets only the remaining space; reversed, the log would lie under the panel.
			Controls.Add(log);
			Controls.Add(panel);

			timer.Interval = 100;
			timer.Tick += TimerTick;
			sendButton.Click += SendClick;
			baudButton.Click += BaudClick;
			Load += FormLoad;
			FormClosed += FormClose;
		}

		void FormLoad(object sender, EventArgs e)
		{
			if (analyzer.Init())
			{
				baudBox.Text = analyzer.GetBaud().ToString();
				timer.Start();
			}
		}

		void FormClose(object sender, FormClosedEventArgs e)
		{
			timer.Stop();
			analyzer.CleanUp();
		}

		void TimerTick(object sender, EventArgs e)
		{
			string line = analyzer.ReceiveLine(removeEcho.Checked);
			// A null result means nothing is printed this tick.
			if (line != null)
				PrintInfo(UsartAnalyzer.ConvertToText(line, hideCrLf.Checked));
		}

		void SendClick(object sender, EventArgs e)
		{
			try
			{
				analyzer.TransmitData(sendBox.Text + analyzer.lineTerminator);
			}
			catch (Exception ex) when (ex is ArgumentException || ex is OverflowException)
			{
				PrintError(ex.Message);
			}
		}

		void BaudClick(object sender, EventArgs e)
		{
			int baud;
			// TryParse short-circuits, so text like "fast" never reaches SetBaud; a refused rate
			// gives the same message.
			if (int.TryParse(baudBox.Text, out baud) && analyzer.SetBaud(baud))
				PrintInfo("Baud rate: " + analyzer.GetBaud());
			else
				PrintError("Error setting baud rate");
		}

		public void PrintInfo(string text)
		{
			Print(text, Color.Black);
		}

		public void PrintError(string text)
		{
			Print(text, Color.Red);
		}

		void Print(string text, Color color)
		{
			// Moving the caret to the end first makes the color apply only to the appended text,
			// keeping earlier lines' colors.
			log.SelectionStart = log.TextLength;
			log.SelectionColor = color;
			log.AppendText(text + "\n");
		}
	}
}
