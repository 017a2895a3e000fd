using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace TrolleyPC
{
	// --------------------------------------
	internal class SerPort : IDisposable
	{
		//Event, ktery se vyvola v okamziku,
		//kdy je na seriovem portu prijat znak
		public event SerialDataReceived DataRecive;

		public SerialPort _port;      //Vlastni seriovy port

		private string SeparateStart = "";          //Uvodni separator pro prichozi data
		private string SeparateEnd = "";            //Ukonceni zpravy pr6ichazejicich daat
		private char[] buffer;               //Pufr pro prichozi data
		private int DataLenght;                   //Delka zpravy
		private int BufferLenght;                   //Pocet znaku v prijmovem pufru
		private int buferIndex;                    //Index posledniho prijatteho znaku (kde ted zapisovat)
		private int StartOK = -1;                  //Zvaha prijmu platne zpravy
		private int Dataproces;                    //Spusobzpracovani prichozi zpravy


		public SerPort(string name, int baudrate, string StartSep, int lenght, int bufferLenght)
		{
			_port = new SerialPort(name, baudrate);
			SeparateStart = StartSep;
			buffer = new char[bufferLenght];
			BufferLenght = bufferLenght;
			DataLenght = lenght;
			StartOK = -1;
			Dataproces = 1;
		}

		public SerPort(string name, int baudrate, string StartSep, string EndSep, int bufferLenght)
		{
			_port = new SerialPort(name, baudrate);
			SeparateStart = StartSep;
			SeparateEnd = EndSep;
			buffer = new char[bufferLenght];
			BufferLenght = bufferLenght;
			StartOK = -1;
			Dataproces = 2;
		}

		/** Konstruktor s raw daty pro pripad, ze se nemohou spravne zobrazovat*/
		public SerPort(string name, int bufferLenght)
		{
			_port = new SerialPort(name);
			buffer = new char[bufferLenght];
			BufferLenght = bufferLenght;
			// This constructor sets no start marker, so reception relies on the default empty
			// separator.
			ClearBuffer();
			Dataproces = 1;
		}

		/** Uvolneni vsech prostredku alokovanych pro port - interface IDisposable*/
		public void Dispose()
		{
			try
			{
				if (_port.IsOpen) _port.Close();
				_port.Dispose();
				buffer = null;
			}
			catch (System.Exception)
			{

			}
		}

		/* Otevri danny serial port */
		public bool Open()
		{
			try
			{
				_port.Open();
				_port.DiscardInBuffer();
				_port.DiscardOutBuffer();

				// The handler is attached only after the discards, so stale input never reaches
				// the parser.
				_port.DataReceived += new SerialDataReceivedEventHandler(_port_DataReceived);
				return true;
			}
			catch
			{
				// After a failed open _port is null: IsOpen reports false and the settings throw
				// until it is rebuilt.
				_port = null;
				return false;
			}

		}

		/* Zavre otevreny serialovy port */
		public void Close()
		{
			try
			{
				_port.DiscardInBuffer();
				_port.DiscardOutBuffer();
				_port.Close();
				_port.DataReceived -= new SerialDataReceivedEventHandler(_port_DataReceived);
			}
			catch
			{
				MessageBox.Show("Error - port can not close !!!", "TrolleyPC", MessageBoxButtons.OK, MessageBoxIcon.Error);

				_port = null;
			}
		}

		public int Baudrate
		{
			get { return _port.BaudRate; }
			set { _port.BaudRate = value; }
		}

		/* Nastaveni separatoru */
		public void SetSeparate(string start, string end)
		{
			SeparateStart = start;
			SeparateEnd = end;
		}

		/* Nastaveni rychlosti a separatoru*/
		public void SetPort(int Baudrate, string StartSep, int lenght)
		{
			_port.BaudRate = Baudrate;
			SeparateStart = StartSep;
			DataLenght = lenght;
		}

		/* Nastaveni separatoru pouzivaneho pro komunikaci s E3-08 */
		public void SetSeparate(string start, int lenght)
		{
			SeparateStart = start;
			DataLenght = lenght;
		}

		/* Test, zda je port otevreny */
		public bool IsOpen
		{
			get { return _port != null && _port.IsOpen; }
		}

		/* Zapis dat z pole znaku do outuputniho pufru seriovaho portu*/
		public void Write(byte[] data)
		{
			try
			{
				if (_port.IsOpen)
				{
					_port.Write(data, 0, data.Length);

				}
			}
			catch
			{
				MessageBox.Show("Serial port lost from system !!!", "TrolleyPC", MessageBoxButtons.OK, MessageBoxIcon.Error);

				_port = null;
			}

		}

		/* Zapis dat z outgoing buffer */
		public void Write(string s)
		{
			try
			{
				if (_port.IsOpen)
				{
					_port.Write(s);
				}
			}
			catch
			{
				MessageBox.Show("Serial port lost from system !!!", "TrolleyPC", MessageBoxButtons.OK, MessageBoxIcon.Error);

				_port = null;
			}
		}

		/* Eventa vyzvedavajici data z inguning bufferu*/
		private void _port_DataReceived(object s, SerialDataReceivedEventArgs e)
		{
			try
			{
				int num = _port.BytesToRead;
				// When the new bytes would not fit, everything received so far is dropped and at
				// most BufferLenght - 1 chars are read, so a partial message is lost rather than
				// overrunning the array.
				if (buferIndex + num > BufferLenght)
				{
					ClearBuffer();
					num = BufferLenght - 1;
				}

				//Naplnim rawdata...
				num = _port.Read(buffer, buferIndex, num);
				buferIndex = buferIndex + num;

				//Mam prijmout uvodni znak zpravy
				if (StartOK == -1)
				{
					// StartOK keeps the start marker position between reads, so later reads only
					// look for the end or wait for the length.
					StartOK = Search(buffer, SeparateStart, 0);
					if (StartOK == -1)
					{
						return;
					}
				}

				switch (Dataproces)
				{
					case 1: //Mam vytvorit pole char[] (&qrcode - pak rovnou mohu return)!!!
						// Fixed-length mode waits until DataLenght chars exist from the start
						// marker on, e.g. start at 5 with length 12 needs buferIndex of at least
						// 17.
						if (buferIndex - StartOK >= DataLenght)
						{
							char[] data = new char[DataLenght];
							Array.Copy(buffer, StartOK, data, 0, DataLenght);
							// Only one message is handed on per read; any chars after it are
							// discarded by ClearBuffer.
							DataRecive(data, DataLenght);
							ClearBuffer();
						}
						break;

					case 2:
						// The end marker is searched only after the start marker, so a start
						// marker that also contains the end text cannot end the message by itself.
						int index = Search(buffer, SeparateEnd, StartOK + SeparateStart.Length);
						if (index == -1)
						{
							return;
						}

						// The handed-on message runs from the first char of the start marker
						// through the last char of the end marker, e.g. start at 3, end found at
						// 10, end marker of 2 chars gives 10 + 2 - 3 = 9 chars.
						int lenght = index + SeparateEnd.Length - StartOK;
						char[] data1 = new char[lenght];
						Array.Copy(buffer, StartOK, data1, 0, lenght);
						DataRecive(data1, lenght);
						ClearBuffer();

						break;

				}
			}
			catch
			{
				// Any failure while reading or handing on a message resets reception so the next
				// start marker can be found from scratch.
				ClearBuffer();
			}
		}

		/* Nahodi vstupni pufr do pocatecniho stavu*/
		private void ClearBuffer()
		{
			Array.Clear(buffer, 0, BufferLenght);
			buferIndex = 0;
			StartOK = -1;
		}

		/* Podoba se na indexOf(), ale pracuje se znakovým polem  */
		private int Search(char[] source, String token, int pocatek)
		{
			//Mam pole znaku a retezec,  Mohu provest porovnani:
			//	- Pozice prvniho znaku, kde je mozne najit zacatky retezce
			//	- Pro tuto pozici k zpracovavanemu znaku pridam dalsi znak z pole znaku a porovnam jej s execptovanym prvkem v retezci
			//	- dokud se toto shoduje, tak pokracuju dokud

			for (; ; )
			{
				try
				{
					if (source.Length < token.Length)
					{
						return -1;
					}

					//Prazdny retezec je nalezen hned na pocatku, jako u indexOf()
					if (token.Length == 0) return pocatek;

					// The search covers the whole buffer, including cleared chars past buferIndex,
					// not only what has been received.
					int pos = Array.IndexOf(source, token[0], pocatek, source.Length - pocatek);
					if (pos == -1)
					{
						return -1;
					}

					if ((source.Length - pos + 1) < token.Length) return -1;
					//Je zbytek zdroje jeste dlouhy jako pozadovany retezec

					bool shoda = true;
					for (int i = 1; i < token.Length; i++)
					{
						//Cyklus musi zacinat od jednicky, protoze prvni pismeno uz je nalezeno i hledanem retezci
						if (source[pos + i] != token[i]) shoda = false;
					}

					//Pokud dojedeme do konce celeho cyklu, a pitva se shoduje, pak bylo nalezeno, co se hledalo...
					if (shoda) return pos;
					// After a partial match the search resumes one char later, so overlapping
					// candidates are still tried.
					pocatek = pos + 1;

				}
				catch
				{
					// An index past the array end while comparing the tail is reported as not
					// found.
					return -1;
				}
			}
		}


		/* Vytvoreni a odeslani zpravy PC->SerialPort s CRC */
		public void WriteCRC(string source)
		{
			try
			{
				if (_port.IsOpen)
				{

					int crc = 0;
					int lenght = source.Length;
					// Four extra bytes hold the checksum, a ';' and the CR LF pair.
					byte[] b = new byte[lenght + 4];
					for (int i = 0; i < lenght; i++)
					{
						// Each char is cut to its low byte, so only single-byte text keeps its
						// value.
						b[i] = (byte)source[i];
						// The checksum is the XOR of all sent bytes, e.g. "AB" gives 0x41 ^ 0x42 =
						// 0x03.
						crc = (b[i] ^ crc);
					}
					b[lenght] = (byte)crc;
					b[lenght + 1] = (byte)';';
					b[lenght + 2] = 13; // '\r'
					b[lenght + 3] = 10;  //'\n'

					if (_port.IsOpen) _port.Write(b, 0, b.Length);
				}
			}
			catch
			{
				MessageBox.Show("Serial port lost from system !!!", "TrolleyPC", MessageBoxButtons.OK, MessageBoxIcon.Error);

				if (_port != null) _port.Close();
			}
		}

	}
}
