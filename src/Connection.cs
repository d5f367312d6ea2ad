/*
 * Opens a TCP listener on the given port on every local address and waits on a background thread
 * for one client, then wraps that client's stream in a line reader. The game thread polls
 * ReadMessage each frame, which returns a line once one has fully arrived and null otherwise, so
 * that thread never waits on the network. The listening thread writes client, hasConnection and
 * streamReader, which the game thread reads. Cleanup stops the listener and closes the client,
 * after which isConnected reports false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Xml.Serialization;

namespace MirrorMatch
{
    class Connection
    {
        bool hasConnection;
        List<string> messageList;

        TcpListener tcpListener;
        Thread listenThread;
        Thread clientThread;
        TcpClient client;
        string latestMessage;
        NetworkStream networkStream;
        StreamReader streamReader;
        /// <summary>
        /// Read started by an earlier ReadMessage call and possibly still in flight; it is kept
        /// across calls so each line is requested once and polled until done.
        /// </summary>
        Task<string> pendingLine;

        private byte[] buffer = new byte[8192];

        public Connection(int port)
        {
            this.hasConnection = false;
            this.messageList = new List<string>();
            this.client = null;

            this.tcpListener = new TcpListener(IPAddress.Any, port);
            // Listening starts as soon as the object is built; the thread ends after one client is
            // accepted or when accept fails.
            this.listenThread = new Thread(new ThreadStart(ListenForClients));
            this.listenThread.Start();
            

        }

        #region Server/Listener

        // Listen for clients.
        private void ListenForClients()
        {
            try
            {
                // Start listening for client requests.
                this.tcpListener.Start();

                // The accept blocks, so this body runs once: the first client sets hasConnection
                // and ends the loop, and no later client is accepted here.
                while (!this.hasConnection)
                {
                    // Wait for connection...
                    this.client = this.tcpListener.AcceptTcpClient();
                    this.hasConnection = true;
                }

                this.networkStream = this.client.GetStream();
                this.streamReader = new StreamReader(this.networkStream);
            }
            catch // Most likely the tcpListener isn't listening anymore.
            {
            }
        }

        #endregion

        #region Client/Sender

        public string ReadMessage()
        {
            string message = null;
            try
            {
                // Before a client connects the stream is null; the resulting exception is
                // swallowed and null returned.
                // One line is read at a time without blocking, lines already buffered by the
                // reader included.
                if (this.pendingLine == null)
                    this.pendingLine = this.streamReader.ReadLineAsync();
                if (this.pendingLine.IsCompleted)
                {
                    message = this.pendingLine.Result;
                    this.pendingLine = null;

                    // An empty line is reported as no message, so a caller cannot tell a blank
                    // line from a poll with nothing ready; at end of stream the read yields null
                    // as well.
                    if (message == "")
                    {
                        message = null;
                    }
                }
            }
            catch
            {

            }
            return message;
        }

        public void Cleanup()
        {
            // Stopping the listener ends the blocking accept, and with it the listening thread.
            this.hasConnection = false;

            if (this.tcpListener != null)
                this.tcpListener.Stop();

            if (this.client != null)
                this.client.Close();
        }

        public string getMessage()
        {
            string returnMessage = this.latestMessage;
            this.latestMessage = "";
            return returnMessage;
        }

        public bool hasMessage()
        {
            if (latestMessage == null || latestMessage == "")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region Getters,_Setters_and_Other_Trash

        public bool isConnected()
        {
            return this.hasConnection;
        }

        public TcpClient getClient()
        {
            return this.client;
        }

        #endregion
    }
}
