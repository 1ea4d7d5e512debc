/*
 * Opens a TCP telnet connection to a device, answers its option negotiation, logs in when prompts
 * appear and reports back to the owning reboot object. open_connection connects synchronously,
 * arms an 8-second login timer and starts the first asynchronous receive. OnRecievedData then
 * answers each batch and starts the next receive, so one receive is pending at a time and all of
 * them share m_byBuff. Prompts are answered through DoSendAndReceive, and
 * treboot.connection_finished is called when login text ends, on silence, on timeout or on
 * failure. DoSend and SendMessage carry later commands, each resetting a 2-second timer that
 * closes the socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;


namespace Target_Reboot
{
	/// <summary>
	/// TelnetSession implements all needed for open a Telnet session with a Fentetor Device
	/// </summary>
	internal class TelnetSession
	{
        // Socket object for telnet connection
		public Socket telnetSocket;
        
        // Maintaining the state
		public string ipadd="";
		/// <summary>
		/// Credentials sent as plain text followed by CRLF when the device shows a login or
		/// password prompt.
		/// </summary>
		public string user, pass;

		public  bool connecting;
		public string fileconfig="";
		
        // Data stream can straddle buffer boundaries, even with messages
		// If you want to use a string full of data, need to hold it somewhere
        public string strWorkingData = "";

        /// <summary>
        /// Receive buffer reused by every BeginReceive; sharing it works only because each new
        /// receive starts after the previous one has completed.
        /// </summary>
        private byte [] m_byBuff = new byte[32767];
		private byte [] headcheck=new byte[2];
		private byte [] headcheck2=new byte[2];
        private IPEndPoint endp;
        private IPAddress address;
		private int port;
        /// <summary>
        /// Owner notified through connection_finished; it must be set before open_connection, since
        /// even the failure path calls it.
        /// </summary>
        public reboot treboot;
		/// <summary>
		/// When false, the first text received ends the connection phase at once instead of waiting
		/// for prompts.
		/// </summary>
		public bool need_auth;

        public string sRecieved = ""; // Private interface components
        /// <summary>
        /// Stays true until is_pass sees a password prompt; after that any received text counts as
        /// the end of login.
        /// </summary>
        private bool first_login = true;
        
        private Socket sock;
        /// <summary>
        /// timer closes the socket 2 s after each DoSend, login_timer reports an authentication
        /// failure if 8 s pass without DoSend, and receive_timer ends the connection phase after
        /// 500 ms without more data.
        /// </summary>
        public System.Threading.Timer timer,login_timer,receive_timer;

        /// <summary>
        /// Constructor, uses parameters adress and port to connect to an endpoint
        /// </summary>
        /// <param name="_address">A valid IP address where to connect</param>
        /// <param name="_port">TCP port where to connect (telnet uses 23).</param>
        public TelnetSession(IPAddress _address, int _port)
        {
            address = _address;
            port = _port;
        }

        /// <summary>
        /// Only builds the socket and endpoint; open_connection does the connecting.
        /// </summary>
        private void config_socket()
        {
            telnetSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); 
            endp = new IPEndPoint(address, port); 
        }

		/// <summary>
		/// Completion callback for every BeginReceive. It first cancels any pending receive_timer,
		/// then treats a batch starting with IAC as option negotiation and any other batch as text.
		/// A zero-byte receive starts no new receive, and every exception is swallowed, so in both
		/// cases the receive chain simply stops.
		/// </summary>
		private void OnRecievedData(IAsyncResult ar)
		{
				if (receive_timer!= null)
					receive_timer.Dispose();
				try{
                sock  = (Socket)ar.AsyncState; // recibe el socket q envio esta llamada
                int nBytesRec = sock.EndReceive(ar);

                if (nBytesRec > 0)
                {
					// The reply is built position by position with the same length, each IAC verb
					// option triple mirrored with a refusing verb except WILL for option 0x01,
					// which is accepted. For example FF FD 18 becomes FF FC 18 and FF FB 01
					// becomes FF FD 01.
					if (m_byBuff[0]==0xFF)
						{
							int i;
							bool answered = false; // a login or password answer starts the next receive itself
							byte[] reply= new byte[nBytesRec];
							
							for (i=0;i<nBytesRec;i++)
							{
																
								if (m_byBuff[i]==0xFF) //IAC: 0xFF
								{
									reply[i]=0xFF;//IAC: 0xFF
									i++;
									if (i !=nBytesRec)
									{
									// WILL for any other option and WON'T get DON'T, and every
									// other verb (DO, DON'T) gets WON'T.
									if (m_byBuff[i]==0xFB && m_byBuff[i+1]==0x01) //WILL
										reply[i]=0xFD; //DO	
									else 
										if (m_byBuff[i]==0xFB || m_byBuff[i]==0xFC)
											reply[i]=0xFE; //DON’T								
										else
											reply[i]=0xFC; //WON’T

									i++;
									}
									
									// Option byte copied unchanged; the for loop's own increment
									// then steps past it to the next triple.
									if (i != nBytesRec)
									reply[i]=m_byBuff[i];
								}
								else
								{
									sRecieved="";
									// First non-IAC byte: the rest of the batch is text and is
									// checked for prompts, then the reply is cut to the
									// negotiation part and the loop ends.
									sRecieved = System.Text.Encoding.ASCII.GetString(m_byBuff, i,nBytesRec-i);
									sRecieved = sRecieved.Replace("^@", string.Empty);
									if (first_login)
										if (need_auth)
										{
											if (is_login(sRecieved)) //Received Login
											{
												send_user();
												answered = true;
											}
											else
												if (is_pass(sRecieved))
												{
													send_pass();
													answered = true;
												}
										}
										else
											treboot.connection_finished();
									
									Array.Resize(ref reply, i); // answer the options only, not the text after them
									i=nBytesRec;
								}
							}
							
							// After a prompt, send_user or send_pass has already sent the
							// credential and started the next receive, so the negotiation reply
							// goes out after it with Send only; otherwise sending the reply also
							// starts the next receive.
							if (answered)
								telnetSocket.Send(reply, 0, reply.Length, SocketFlags.None);
							else
								DoSendAndReceive(reply);
							
						}
						else
						{
							sRecieved="";
							sRecieved = System.Text.Encoding.ASCII.GetString(m_byBuff, 0,nBytesRec);
							sRecieved = sRecieved.Replace("^@", string.Empty);
							
							// Plain text: prompts get credentials, other text during
							// authentication waits for more, and text after the password prompt,
							// or when no authentication is needed, ends the connection phase at
							// once.
							if (first_login)
							{
								if (need_auth)
								{

									if (is_login(sRecieved)) //Received Login
										send_user();
									else 
										if (is_pass(sRecieved)) // Received Pass Prompt
											send_pass();
									else 
									{
										// Fires after 500 ms unless the receive below completes
										// first, since OnRecievedData disposes it on entry.
										receive_timer=new System.Threading.Timer(new TimerCallback(receive_timer_timeout),null,500,100);

										AsyncCallback recieveData = new AsyncCallback(OnRecievedData);								
										telnetSocket.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, telnetSocket);
									} 
								}
								else
									treboot.connection_finished();
							}
							else
								treboot.connection_finished();
						}
                }
				}
				catch
				{
				}
            
		}

		/// <summary>
		/// Returns true once the TCP connection is up and the first receive is pending, with login
		/// continuing asynchronously. Connect exceptions are swallowed and the result is judged by
		/// Connected alone; on failure the socket is closed, the user is told and the owner is
		/// notified before false is returned.
		/// </summary>
		public bool open_connection()
		{
			try
			{
				this.config_socket();
				telnetSocket.Connect(endp); 
			}
			catch
			{
			}
			
			if (telnetSocket.Connected) 
				{ 
					// 8-second limit for login to reach DoSend; DoSendAndReceive does not stop it,
					// so sending credentials alone does not cancel it.
					login_timer=new System.Threading.Timer(new TimerCallback(login_timer_timeout),null,8000,100);

					AsyncCallback recieveData = new AsyncCallback(OnRecievedData);
					telnetSocket.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, telnetSocket);
					return true;
				}
			else 
				{
					close();
					MessageBox.Show("Couldn't connect to "+ address.ToString() +":"+ port.ToString() ,"Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					treboot.connection_finished();
					return false;
				}
		}
        /// <summary>
        /// Method to send text through the telnet connection
        /// </summary>
        /// <param name="strText">Text to send</param>
        public void DoSend(string strText)
        {
            try
            {
				// The first command sent ends the login timeout.
				if (login_timer!=null)
					login_timer.Dispose();

                if (telnetSocket.Connected)
                { // Send the data
                    byte[] byData;
                    int i;
                    byData = new byte[strText.Length];
                    // Each char becomes one byte by value, which limits the text to characters 0
                    // to 255.
                    for (i = 0; i < strText.Length; i++)
                    {
                        byte x = System.Convert.ToByte(strText[i]);
                        byData[i] = x;
                    }

                    telnetSocket.Send(byData, 0, byData.Length, SocketFlags.None);
					
					if (timer!=null)
						timer.Dispose();
					// Restarted on every send, so the socket closes 2 s after the last command.
					timer=new System.Threading.Timer(new TimerCallback(timer_timeout),null,2000,100);
                }
            }
            catch
            {
                MessageBox.Show("Connection Lost.","Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

		/// <summary>
		/// Sends the bytes and starts the next receive, keeping the chain of OnRecievedData calls
		/// going.
		/// </summary>
		public void DoSendAndReceive(byte[] bytes)
        {
            try
            {
                if (telnetSocket.Connected)
                { 
                    telnetSocket.Send(bytes, 0, bytes.Length, SocketFlags.None);
					
					AsyncCallback recieveData = new AsyncCallback(OnRecievedData);
					telnetSocket.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, telnetSocket);
                }
            }
            catch
            {
                MessageBox.Show("Connection Lost.","Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

		public void DoSendAndReceive(string strText)
        {
            try
            {
                if (telnetSocket.Connected)
                { 
                    byte[] byData;
                    int i;
                    byData = new byte[strText.Length];
                    for (i = 0; i < strText.Length; i++)
                    {
                        byte x = System.Convert.ToByte(strText[i]);
                        byData[i] = x;
                    }

                    telnetSocket.Send(byData, 0, byData.Length, SocketFlags.None);
				
					AsyncCallback recieveData = new AsyncCallback(OnRecievedData);
					telnetSocket.BeginReceive(m_byBuff, 0, m_byBuff.Length, SocketFlags.None, recieveData, telnetSocket);
                }
            }
            catch
            {
                MessageBox.Show("Connection Lost.","Connection Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }


        /// <summary>
        /// Appends CRLF unless SuppressCarriageReturn is true, then goes through DoSend and its
        /// 2-second close timer.
        /// </summary>
        public void SendMessage(string Message, bool SuppressCarriageReturn)
        { // Simple wrapper accessedy by component object
            if (SuppressCarriageReturn == false)
                DoSend(Message + "\r\n");
            else
                DoSend(Message);
        }

		/// <summary>
		/// Timers are not disposed here; each timeout callback disposes its own.
		/// </summary>
		public void close()
		{
			if (this.telnetSocket != null) 
				this.telnetSocket.Close();
		}
        // Timeout thread
		private void timer_timeout(Object state)
		{ 
			timer.Dispose();
			close();
		}
		
		/// <summary>
		/// Login did not reach DoSend within 8 s: every timer stops, the socket closes and the
		/// owner is told the connection phase is over.
		/// </summary>
		private void login_timer_timeout(Object state)
		{ 
			login_timer.Dispose();
            
			if (timer!=null)
				timer.Dispose();
			if (receive_timer!=null)
				receive_timer.Dispose();
			close();
					
			MessageBox.Show("There was an authentication error, maybe user or password are incorrect or remote device doesn´t need Telnet authentication.","Authentication error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			treboot.connection_finished();
		}
		/// <summary>
		/// 500 ms without further data after unrecognized text is taken as the end of login.
		/// </summary>
		private void receive_timer_timeout(Object state)
		{ 
			receive_timer.Dispose();
			treboot.connection_finished();
		}

		//**************************************************************
		//if received something into begining of flux, send user text //
		//**************************************************************
		private bool is_login(string text)
		{
			// Trimming and lowercasing first lets a prompt such as "Login: " with surrounding line
			// breaks match through its "login:" ending.
			if ( (text.Trim().ToLower().EndsWith("user:")) || (text.Trim().ToLower().EndsWith("login:")))
				return true;
			return false;
		}

		//**************************************************************
		//if received something into begining of flux, send pass text //
		//**************************************************************
		private bool is_pass(string text)
		{
            
			if ( (text.Trim().ToLower().EndsWith("pass:")) || (text.Trim().ToLower().EndsWith("password:")))
			{
				// Side effect: recognizing the password prompt ends the first-login phase, so the
				// next received text finishes the connection.
				first_login=false;
                
				return true;
			}
			return false;
		}
		private void send_user()
		{
			DoSendAndReceive(user+"\r\n");
		}

		private void send_pass()
		{
			DoSendAndReceive(pass+"\r\n");
		}
    }
}
