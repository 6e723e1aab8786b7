using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net.Sockets;
using System.ServiceProcess;

using MySql.Data.MySqlClient;
using ProtoBuf;
using ProtoBuf.Meta;

using Dapper;

using log4net;


namespace DorveDex
{
    public class AsyncClient
    {
        public int lastBytesReceived;

        // Receive buffer.
        public byte[] inputBuffer = new byte[204800];

        private Worker w;
        
        private byte[] outputBuffer = new byte[0];

        public ConcurrentQueue<byte[]> outputQueue = new ConcurrentQueue<byte[]>();

        private object sendInProgressSync = new object();
        private object runningSync = new object();

        public ILog log;

        private Socket socket = null;

        private int lastBytesSent;


        private bool sendInProgress = false;
        private bool running = false;


        private string serverAddress;
        private int serverPort;

        public DateTime lastActivity;

        public AsyncClient(Worker w, ILog log)
        {
            this.w = w;
            this.log = log;

            lastActivity = DateTime.UtcNow;
        }

        public bool isRunning()
        {
            lock (runningSync)
            {
                return running;
            }
        }

        public void Run()
        {
            // Only one Run may be active; a second call while running returns without opening
            // another socket.
            lock (runningSync)
            {
                if (running)
                {
                    return;
                }
                running = true;
            }

            lastActivity = DateTime.UtcNow;

            lastBytesReceived = 0;

            // Send and receive state is reset on every start so leftovers from a previous
            // connection are never resent or re-parsed.
            outputBuffer = new byte[0];
            lastBytesSent = 0;
            outputQueue = new ConcurrentQueue<byte[]>();
            sendInProgress = false;

            // The address is re-read on every Run, so settings changes apply at the next
            // reconnect.
            serverAddress = w.workerConfig.UsePOP3PumpSettings ? w.POP3PumpSettings["ServerAddress"] : w.workerConfig.ServerAddress;
            serverPort = w.workerConfig.ServerPort;


            // Create a TCP/IP socket.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            log.InfoFormat("Соединяемся с {0}:{1}...", serverAddress, serverPort);

            try
            {
                socket.BeginConnect(serverAddress, serverPort, new AsyncCallback(ConnectCallback), null);
            }
            catch (SocketException e)
            {
                log.Error(e.Message);
                Close(true);
            }
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            lastActivity = DateTime.UtcNow;

            try
            {
                socket.EndConnect(ar);

                w.OnConnect();

                StartReceive();
            }
            catch (SocketException e)
            {
                log.Error(e.Message);
                Close(true);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Непредвиденное завершение потока: {0}", e);
                Close(true);
            }
        }


        private void StartReceive()
        {
            lastActivity = DateTime.UtcNow;

            if (!socket.Connected)
            {
                Close(true);
                return;
            }

            // When earlier data fills the buffer this only logs; the receive below is then posted
            // with a count of zero.
            if (inputBuffer.Length - lastBytesReceived == 0)
            {
                log.Error("Переполнение входящего буфера");
            }

            try
            {
                socket.BeginReceive(inputBuffer, lastBytesReceived, inputBuffer.Length - lastBytesReceived, 0,
                    new AsyncCallback(ReceiveCallback), null);
            }
            catch (SocketException e)
            {
                log.Info(GetMessageByCode(e.ErrorCode));
                Close(true);
            }
            catch (ObjectDisposedException)
            {
                // The socket is already disposed, so only OnClose and the running flag are
                // handled.
                Close(false);
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            lastActivity = DateTime.UtcNow;

            int bytesReads;

            try
            {
                bytesReads = socket.EndReceive(ar);
                // Data accumulates from offset lastBytesReceived; the buffer is never rewound
                // here, so whatever OnReceive reads must reset or shift this counter.
                lastBytesReceived += bytesReads;
            }
            catch (SocketException e)
            {
                log.Info(GetMessageByCode(e.ErrorCode));
                Close(true);
                return;
            }
            catch (ObjectDisposedException)
            {
                Close(false);
                return;
            }

            // A zero-byte read means the server closed its side, so the connection is torn down
            // instead of receiving again.
            if (bytesReads > 0)
            {
                try
                {
                    w.OnReceive();
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Непредвиденное завершение потока: {0}", e);
                    Close(true);
                    return;
                }
            }
            else
            {
                log.Info("Соединение разорвано сервером");
                Close(true);
                return;
            }

            StartReceive();
        }

        public void SafeSend()
        {
            // Holding the lock across StartSend stops two callers from both seeing no send in
            // progress and posting overlapping sends.
            lock (sendInProgressSync)
            {
                if (sendInProgress)
                {
                    return;
                }
                StartSend();
            }
        }

        private void StartSend()
        {
            lastActivity = DateTime.UtcNow;

            lock (sendInProgressSync)
            {
                sendInProgress = true;
            }

            try
            {
                // A partly sent buffer is always finished before the next queued message is taken,
                // which keeps messages in queue order.
                if (outputBuffer.Length > 0 && outputBuffer.Length > lastBytesSent)
                {
                    socket.BeginSend(outputBuffer, lastBytesSent, outputBuffer.Length - lastBytesSent, 0,
                        new AsyncCallback(SendCallback), null);
                }
                else if (outputQueue.Count > 0)
                {
                    // Dequeuing straight into outputBuffer makes the new message the current send
                    // target; lastBytesSent is 0 here because a finished buffer resets it.
                    if (outputQueue.TryDequeue(out outputBuffer))
                    {
                        socket.BeginSend(outputBuffer, 0, outputBuffer.Length, 0,
                        new AsyncCallback(SendCallback), null);
                    }
                    else
                    {
                        log.Info("Output Queue Failed");
                        Close(true);
                    }
                }
                else
                {
                    lock (sendInProgressSync)
                    {
                        sendInProgress = false;
                    }
                }
            }
            catch (SocketException e)
            {
                log.Info(GetMessageByCode(e.ErrorCode));
                Close(true);
            }
            catch (ObjectDisposedException)
            {
                Close(true);
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            lastActivity = DateTime.UtcNow;

            try
            {
                int bytesSent = socket.EndSend(ar);
                lastBytesSent += bytesSent;
            }
            catch (SocketException e)
            {
                log.Info(GetMessageByCode(e.ErrorCode));
                Close(true);
                return;
            }
            catch (ObjectDisposedException)
            {
                Close(true);
                return;
            }

            // Sends can complete partially; for example, 3000 of a 5000-byte buffer sent leaves
            // lastBytesSent at 3000 and the remaining 2000 go on the next StartSend.
            if (outputBuffer.Length == lastBytesSent)
            {
                outputBuffer = new byte[0];
                lastBytesSent = 0;
            }
            // A partly sent buffer is resumed even when the queue is empty.
            if (outputBuffer.Length > lastBytesSent || outputQueue.Count > 0)
            {
                StartSend();
            }
            else
            {
                lock (sendInProgressSync)
                {
                    sendInProgress = false;
                }
            }
        }

        public void Close(bool closeSocket)
        {
            lastActivity = DateTime.UtcNow;

            if (closeSocket)
            {
                try
                {
                    // Shutdown throws if the socket never connected or is already closed; errors
                    // are ignored so OnClose and the running reset still happen.
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
                catch (Exception)
                {
                }
            }

            try
            {
                w.OnClose();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Непредвиденное завершение потока: {0}", e);
            }
            
            // Running is cleared last so a new Run cannot start before OnClose has finished.
            lock (runningSync)
            {
                running = false;
            }
        }

        private string GetMessageByCode(int code)
        {
            // Winsock error codes are mapped to short log texts; every other code is reported as a
            // client-side disconnect.
            if (code == (int)SocketError.WouldBlock)
            {
                return "Connection timeout";
            }
            else if (code == (int)SocketError.Interrupted)
            {
                return "Disconnected by server";
            }
            else
            {
                return "Disconnected by client";
            }
        }
    }
}
