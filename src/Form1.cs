using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Net.Sockets;

namespace TrolleyPC
{
	/// <summary>
	/// Handler signature for data read from the serial port, with its length.
	/// </summary>
	public delegate void SerialDataReceived(Char[] data, int lenght); // delegat serial portu
	public delegate void StatusSenderTcpServer(string message);
	public delegate void TcpServerInData (Byte[] data); // delegaty ethernetu	
	
}
