/*
 * Runs Form1 against a serial link whose far end the tests hold. One Device fixture is shared by
 * every test in the device collection: it starts the stub script and opens the device side, while
 * the form opens PortPath. Each test gets a new, shown Form1, fills its text boxes and clicks
 * buttons through Click, which returns the text of any message box or null. Receive writes from
 * the device and raises DataReceived by hand, and Sent reads back what the form wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Testy sdileji registr, okna a porty: bezi jeden po druhem
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TrolleyPC.Tests
{
	/// <summary>
	/// Konec kabelu u zarizeni: par pty ze stubs/device.sh, druhy konec otevreny jako SerialPort.
	/// </summary>
	public class Device : IDisposable
	{
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		public readonly string PortPath = Path.Combine(Path.GetTempPath(), "ttyTrolleyTest");
		public readonly string DevicePath = Path.Combine(Path.GetTempPath(), "ttyDeviceTest");
		public readonly SerialPort End;
		private readonly Process socat;

		public Device()
		{
			File.Delete(PortPath);
			File.Delete(DevicePath);
			socat = Process.Start("bash", Root + "/stubs/device.sh " + PortPath + " " + DevicePath);
			// Waits at most 50 × 100 ms = 5 s for the script to create both paths; if they never
			// appear, the loop just ends and the open below runs anyway.
			for (int i = 0; i < 50 && !(File.Exists(PortPath) && File.Exists(DevicePath)); i++) Thread.Sleep(100);
			End = new SerialPort(DevicePath, 9600);
			// With a 5000 ms timeout, Read throws instead of blocking forever when the form sends
			// fewer bytes than expected.
			End.ReadTimeout = 5000;
			End.Open();
		}

		/* Precte presne count bajtu, ktere program poslal */
		public byte[] Read(int count)
		{
			byte[] b = new byte[count];
			// A single Read may return only part of the bytes, so this loops until count bytes are
			// in, e.g. 6 for SendCRC.
			for (int n = 0; n < count; ) n += End.Read(b, n, count - n);
			return b;
		}

		public void Dispose()
		{
			End.Close();
			socat.Kill();
		}
	}

	[CollectionDefinition("device")]
	public class DeviceCollection : ICollectionFixture<Device> { }

	[Collection("device")]
	public class Form1Tests : IDisposable
	{
		private readonly Device device;
		private readonly Form1 form = new Form1();

		/// <summary>
		/// xUnit builds a new Form1Tests per test, so each test starts with a fresh form but the
		/// same Device.
		/// </summary>
		public Form1Tests(Device device)
		{
			this.device = device;
			form.Show();
		}

		public void Dispose()
		{
			form.Close();
		}

		/* Klikne na tlacitko; okno se zpravou, ktere tim vyskoci, zavre a vrati jeho text */
		private static string Click(Button button)
		{
			string text = null;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 200;
			// The tick runs on the UI thread while the modal message box pumps messages. It finds
			// the box by its type name, reads its private text field and closes it, which lets
			// PerformClick return.
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms)
					if (f.GetType().Name == "MessageBoxForm")
					{
						text = (string) f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
						f.Close();
						break;
					}
			};
			timer.Start();
			button.PerformClick();
			timer.Dispose();
			// Null means no message box appeared before the click finished, and the tests read
			// that as success.
			return text;
		}

		private string Open(string port, string baudrate, string start, string end, string lenght)
		{
			form.textPort.Text = port;
			form.textBaudrate.Text = baudrate;
			form.textStart.Text = start;
			form.textEnd.Text = end;
			form.textLenght.Text = lenght;
			return Click(form.buttonOpen);
		}

		/* Zarizeni posle text; az dojde na port programu, vyvola DataReceived jako Windows (Mono ho nevyvola) */
		private object[] Receive(params string[] parts)
		{
			SerialPort p = form.port._port;
			foreach (string part in parts)
			{
				device.End.Write(part);
				// Waits up to 5 s until the program's port holds at least this part's bytes, so
				// the handler sees the whole part.
				for (int i = 0; i < 50 && p.BytesToRead < part.Length; i++) Thread.Sleep(100);
				// Builds the event args through the non-public constructor and calls the protected
				// OnDataReceived, once per part.
				object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
				typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null).Invoke(p, new object[] { args });
			}
			// Lets pending UI work run before the list is read.
			Application.DoEvents();
			// The list is not cleared between calls, so the result holds everything received since
			// the form was created.
			object[] items = new object[form.listData.Items.Count];
			form.listData.Items.CopyTo(items, 0);
			return items;
		}

		[Fact]
		public void NumberCheckOpensNoPort()
		{
			Assert.Equal("Insert value is not number !!!", Open(device.PortPath, "abc", "#", "", "6"));
			Assert.Null(form.port);
			// With no end char, an empty length is rejected the same way as a non-numeric baud
			// rate.
			Assert.Equal("Insert value is not number !!!", Open(device.PortPath, "9600", "#", "", ""));
			Assert.Null(form.port);
		}

		[Fact]
		public void OpenAndClose()
		{
			Assert.Equal("Error - port can not open !!!", Open(device.PortPath + "-none", "9600", "<", ">", ""));
			Assert.Null(form.port);
			// Port, ktery se neotevrel: hlasi zavreny, Send CRC hlasi chybu
			SerPort lost = new SerPort(device.PortPath + "-none", 9600, "<", ">", 16);
			Assert.False(lost.Open());
			Assert.False(lost.IsOpen);
			form.port = lost;
			Assert.Equal("Serial port lost from system !!!", Click(form.buttonSendCRC));
			form.port = null;
			Assert.Null(Open(device.PortPath, "9600", "<", ">", ""));
			SerPort port = form.port;
			Assert.True(port.IsOpen);
			Assert.Null(Click(form.buttonClose));
			Assert.False(port._port.IsOpen);
			Assert.Null(form.port);
		}

		[Fact]
		public void SettingsKept()
		{
			Assert.Null(Open(device.PortPath, "19200", "[", "]", "8"));
			using (Form1 next = new Form1())
			{
				// A second Form1 built after a successful open shows the five values just entered.
				Assert.Equal(new[] { device.PortPath, "19200", "[", "]", "8" },
					new[] { next.textPort.Text, next.textBaudrate.Text, next.textStart.Text, next.textEnd.Text, next.textLenght.Text });
			}
		}

		[Fact]
		public void ReceiveFixedLength()
		{
			Open(device.PortPath, "9600", "#", "", "6");
			// With start char "#" and length 6, "xx" is skipped and "#AB123" is taken, the start
			// char counting toward the six; "4yy" adds no entry.
			Assert.Equal(new object[] { "#AB123" }, Receive("xx#AB1234yy"));
			// Bez uvodniho znaku zacina zprava prvnim prijatym znakem
			Click(form.buttonClose);
			Open(device.PortPath, "9600", "", "", "3");
			// The list still holds "#AB123" from before the close, since this is the same form.
			Assert.Equal(new object[] { "#AB123", "abc" }, Receive("abcd"));
		}

		[Fact]
		public void ReceiveStartAndEnd()
		{
			Open(device.PortPath, "9600", "<", ">", "");
			// The message keeps both delimiters and drops "ab" and "cd".
			Assert.Equal(new object[] { "<12>" }, Receive("ab<12>cd"));
		}

		[Fact]
		public void ReceiveRules()
		{
			Open(device.PortPath, "9600", "<", ">", "");
			// Zprava rozdelena do dvou cteni se preda jednou a cela
			Assert.Equal(new object[] { "<12>" }, Receive("<1", "2>"));
			// Koncovy znak se hleda az za uvodnim
			Assert.Equal(new object[] { "<12>", "<34>" }, Receive(">a<34>"));
		}

		/* Odesle text tlacitkem a vrati count bajtu, ktere precetlo zarizeni */
		private byte[] Sent(Button button, string text, int count)
		{
			Open(device.PortPath, "9600", "<", ">", "");
			// Drops bytes left on the device end by earlier tests, so Read sees only this send.
			device.End.DiscardInBuffer();
			form.textSend.Text = text;
			Click(button);
			return device.Read(count);
		}

		[Fact]
		public void Send()
		{
			Assert.Equal("HELLO", System.Text.Encoding.ASCII.GetString(Sent(form.buttonSend, "HELLO", 5)));
		}

		[Fact]
		public void SendCRC()
		{
			// The two text bytes are followed by two more bytes and CR LF.
			Assert.Equal(new byte[] { 0x41, 0x42, 0x03, 0x3B, 0x0D, 0x0A }, Sent(form.buttonSendCRC, "AB", 6));
		}
	}
}
