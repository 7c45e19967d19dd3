/*
 * Keeps one TalvavanSocket created and connected. startSocket builds it, retrying once a second
 * until creation succeeds, and startListening loops forever: it pumps socket events while
 * connected and reconnects through checkConnection when not. Any exception that escapes the listen
 * loop leads, after a one-second pause, to a full rebuild through startSocket. The socket field is
 * shared by every method and is replaced or nulled by startSocket, stopSocket and the closed
 * handler, so startSocket must run before the others. sendQuery waits up to the configured timeout
 * for a connection before forwarding a command.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Timers;
using System.Threading;
using ContactCenter;

namespace DrabeNo.Helpers
{
    class SocketHandler
    {
        /// <summary>
        /// Static, so each constructor call that passes a TraceSource replaces it for every
        /// instance.
        /// </summary>
        private static TraceSource ts;
        public SocketHandler()
        {
        }

        public TalvavanSocket socket;

        public SocketHandler(TraceSource tso)
        {
            ts = tso;
        }

        /// <summary>
        /// Any existing socket is torn down first, so two never coexist. The retry loop has no
        /// limit, so the calling thread stays here until creation succeeds.
        /// </summary>
        public void startSocket()
        {
            if (socket != null)
            {
                stopSocket();
            }
            socket = initSocket();
            createSocket();
            while (!socket.created)
            {
                Thread.Sleep(1000);
                createSocket();
            }
        }

        public TalvavanSocket initSocket()
        {
            return new TalvavanSocket();
        }
        
        /// <summary>
        /// A false return from Create, or any exception, is swallowed and leaves created false,
        /// which is what startSocket polls. The closed handler is registered only after Create
        /// succeeds.
        /// </summary>
        public void createSocket()
        {
            try
            {
                if (!socket.Create())
                {
                    throw new Exception();
                }
                socket.SetClosedHandler(SocketClosed);
                socket.created = true;
            }
            catch (Exception)
            {
            }
        }

        //  Begin Listening Socket
        public void startListening()
        {
            // The outer loop never exits. contFaults is reset on each pass, so the one-second
            // pause before reconnecting applies only from the second attempt within a pass.
            while (true)
            {
                int contFaults = 0;
                try
                {
                    //Wait for new calls
                    while (true)
                    {
                        // When disconnected, it tries to connect, then spins on DoEvents without
                        // sleeping until StartsReceived is true or the timeout passes. Either way
                        // the inner loop checks the connection again.
                        if (!socket.IsConnected())
                        {
                            if (contFaults > 0)
                            {
                                Thread.Sleep(1000);
                            }
                            checkConnection(1);
                            contFaults++;
                            // Timeout is read as milliseconds: with Timeout 5000 the wait below ends
                            // about 5 s after this point.
                            long ticksStart = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                            bool failed = false;
                            while (!socket.StartsReceived && !failed)
                            {
                                socket.DoEvents();
                                if ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) > (ticksStart + socket.Configuration.Timeout))
                                    failed = true;
                            }
                        }
                        else
                        {
                            // While connected, events are pumped about every 100 ms.
                            socket.DoEvents();
                            Thread.Sleep(100);
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reached only when an exception leaves the inner loop.
                Thread.Sleep(1000);
                // Error no connection to TALVAVAN
                startSocket();
            }
        }

        /// <summary>
        /// Function to stop sockect maintains the disconection of the socket
        /// </summary>
        /// 
        public void stopSocket()
        {
            // Disconnect runs only on a connected socket, while Dispose always runs. Clearing the
            // field makes startSocket build a fresh socket.
            if (socket != null)
            {
                if (socket.IsConnected())
                    socket.Disconnect();
                if (socket != null)
                    socket.Dispose();
            }
            socket = null;
        }

        //  Function to check the socket connections to TALVAVAN
        public bool checkConnection(int tpe)
        {
            // With tpe 1 it tries to connect to the configured address and port. Any other value
            // only checks the state and never connects. It returns false after any recovery step,
            // so the caller must check again.
            if (tpe == 1)
            {
                if (socket.IsConnected())
                {
                    return true;
                }
                else if (socket.Connect(socket.Configuration.TalvavanAddress, socket.Configuration.TalvavanPort))
                {
                    return true;
                }
                // Error 10056 (already connected) disconnects the existing socket; any other failure
                // rebuilds it through startSocket.
                if (socket.GetLastError() == (int)SocketError.IsConnected)
                {
                    socket.Disconnect();
                }
                else
                {
                    // startSocket replaces the socket field and blocks until the new socket is
                    // created.
                    startSocket();
                }
            }
            else
            {
                if (socket.IsConnected())
                {
                    return true;
                }
                if (socket.GetLastError() == (int)SocketError.IsConnected)
                {
                    socket.Disconnect();
                }
                else
                {
                    startSocket();
                }
            }
            return false;
        }

 

        //  Function to send talvavan commands
        public TalvavanRequest sendQuery(string command, string[] pars, int[] pCount, short cmdType, bool waitfor, int tmout, string oType = "", long fid = -1)
        {
            // Polls once a second. With Timeout 3000 it gives up after roughly 3–4 s and returns
            // null, so callers must handle null.
            bool isTimeout = false;
            long startTimeTicks = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            while (!socket.IsConnected() && !isTimeout)
            {
                Thread.Sleep(1000);
                if ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) > startTimeTicks + socket.Configuration.Timeout) isTimeout = true;
            }
            if (!isTimeout)
            {
                return socket.SendQuery(command, pars, pCount, cmdType, waitfor, tmout, oType, fid);
            }
            else {
                return null;
            }
        }


        //  Function to handle socket error commands
        private void ErrorHandlerProcessCommandError(string Command, string Parameters, string ErrorInfo)
        {
        }

        private void SocketConnected(int nErrorCode)
        {
            if (nErrorCode == 0)
            {
                Console.WriteLine("\nSocket connected");
            }
        }

        /// <summary>
        /// Because stopSocket nulls the field, a running listen loop then throws on its next call,
        /// and its catch leads to startSocket after a second.
        /// </summary>
        private void SocketClosed(int nErrorCode)
        {
            stopSocket();
        }


        //  Function to write information to the console
        public static void TraceMessage(string Msg, params object[] args)
        {

            // Msg is a composite format string whose placeholders {0}, {1}… are filled from args.
            // A placeholder index beyond args throws FormatException.
            Console.WriteLine(String.Format(Msg, args));
        }

        //  Function to format error information
        public static void ReportError(string Error, params object[] args)
        {
            String.Format(Error, args);
        }
    }
}
