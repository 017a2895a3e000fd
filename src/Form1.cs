/*
 * Main window that loads serial settings from the registry into text boxes, opens a SerPort with
 * them and lists what it receives. Open builds the port in one of two modes, end string or fixed
 * length, subscribes to its DataRecive event and writes the settings back to the registry only
 * after the port opens. The port field is the shared state: null means closed, and every button
 * handler checks it before use. Received messages arrive on the port's thread and are passed to
 * the window thread before being listed.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;

namespace TrolleyPC
{
	public delegate void SerialDataReceived(Char[] data, int lenght); // delegat serial portu
	public delegate void StatusSenderTcpServer(string message);
	public delegate void TcpServerInData (Byte[] data); // delegaty ethernetu	
	
	/// <summary>
	/// Hlavni okno: nastaveni portu, prijata data a odesilani textu.
	/// </summary>
	public class Form1 : Form
	{
		internal TextBox textPort = new TextBox(), textBaudrate = new TextBox(), textStart = new TextBox(), textEnd = new TextBox(), textLenght = new TextBox(), textSend = new TextBox();
		internal Button buttonOpen = new Button(), buttonClose = new Button(), buttonSend = new Button(), buttonSendCRC = new Button();
		internal ListBox listData = new ListBox();     //Prijate zpravy
		internal SerPort port;                          //Otevreny seriovy port
		private const int BufferLenght = 1024;         //Velikost prijmoveho pufru
		private readonly string[] names = { "Port", "Baudrate", "Start", "End", "Length" };   //Jmena nastaveni v registru
		private readonly TextBox[] fields;             //Pole nastaveni ve stejnem poradi

		public Form1()
		{
			Text = "TrolleyPC";
			FlowLayoutPanel panel = new FlowLayoutPanel();
			panel.Dock = DockStyle.Fill;
			// Built in the same order as names, so index i pairs a label, its text box and its
			// registry value.
			fields = new TextBox[] { textPort, textBaudrate, textStart, textEnd, textLenght };
			for (int i = 0; i < names.Length; i++)
			{
				Label label = new Label();
				label.Text = names[i];
				label.Width = 90;
				panel.Controls.Add(label);
				panel.Controls.Add(fields[i]);
				// A missing registry key leaves the box empty, so the first run starts blank.
				fields[i].Text = Obecne.GetRegistr(names[i]);
			}
			buttonOpen.Text = "Open";
			buttonClose.Text = "Close";
			buttonSend.Text = "Send";
			buttonSendCRC.Text = "Send CRC";
			listData.Size = new System.Drawing.Size(400, 150);
			panel.Controls.AddRange(new Control[] { buttonOpen, buttonClose, listData, textSend, buttonSend, buttonSendCRC });
			Controls.Add(panel);
			ClientSize = new System.Drawing.Size(420, 320);

			buttonOpen.Click += new EventHandler(buttonOpen_Click);
			buttonClose.Click += new EventHandler(buttonClose_Click);
			buttonSend.Click += new EventHandler(buttonSend_Click);
			buttonSendCRC.Click += new EventHandler(buttonSendCRC_Click);
		}

		/* Otevre port podle nastaveni a ulozi nastaveni do registru */
		private void buttonOpen_Click(object sender, EventArgs e)
		{
			// A non-null port is already open, so a second click does nothing until Close.
			if (port != null) return;
			if (!Obecne.IsNumber(textBaudrate.Text)) return;
			// Length is only required when End is empty, because the port is then built with a
			// fixed length instead of an end string.
			if (textEnd.Text.Length == 0 && !Obecne.IsNumber(textLenght.Text)) return;

			// Parsed as double and truncated, so 9600.7 becomes 9600.
			int baudrate = (int) double.Parse(textBaudrate.Text);
			if (textEnd.Text.Length > 0)
				port = new SerPort(textPort.Text, baudrate, textStart.Text, textEnd.Text, BufferLenght);
			else
				port = new SerPort(textPort.Text, baudrate, textStart.Text, (int) double.Parse(textLenght.Text), BufferLenght);
			port.DataRecive += new SerialDataReceived(port_DataRecive);

			if (!port.Open())
			{
				Obecne.Chyba("Error - port can not open !!!");
				// Cleared so a later Open click can retry with corrected settings.
				port = null;
				return;
			}

			for (int i = 0; i < names.Length; i++)
				Obecne.SetRegistr(names[i], fields[i].Text);
		}

		private void buttonClose_Click(object sender, EventArgs e)
		{
			if (port == null) return;
			port.Close();
			port.Dispose();
			// Reset to null so Open can create a new port.
			port = null;
		}

		private void buttonSend_Click(object sender, EventArgs e)
		{
			if (port != null) port.Write(textSend.Text);
		}

		private void buttonSendCRC_Click(object sender, EventArgs e)
		{
			if (port != null) port.WriteCRC(textSend.Text);
		}

		/* Prijata zprava prichazi z vlakna portu, do seznamu ji zapise vlakno okna */
		private void port_DataRecive(char[] data, int lenght)
		{
			BeginInvoke(new MethodInvoker(delegate { listData.Items.Add(new string(data, 0, lenght)); }));
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (port != null) port.Dispose();
			base.OnFormClosed(e);
		}
	}
}
