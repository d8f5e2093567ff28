/*
 * Loads this client's id and password from client.pack, holds shared paths, sync info and logs,
 * and runs a TCP receiver for files pushed to the client. FilesReceiver.Start polls a listener on
 * port 444. For each connection it checks the sent password against ClientStatics.Pass and reads
 * an extension, a 20-byte name field and a size. It writes the body to a "_"-prefixed temporary
 * file in UploadPath and keeps it only if its hash matches the name field. LoadClientPack must
 * therefore run before Start, and a verified client.ssi raises SsiReceived.
 */
using System;
using System.Linq;
using System.Text;
using Structures;
using System.IO;
using System.Windows;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Net;
using System.Threading;

namespace WpfClient
{
    static class ClientStatics
    {
        internal static byte[] Pass;
        internal static int ClientId;

        internal static Window PlayerWindow { get; set; }

        /// <summary>
        /// The first line is ClientId, the second a length n, then n characters are read and each
        /// is truncated to a byte. If the file is shorter, Read returns -1, which the cast turns
        /// into 255. Any failure, such as a missing file or a non-numeric line, shows a message and
        /// ends the process with code -1.
        /// </summary>
        internal static void LoadClientPack()
        {
            Stream stream = null;
            StreamReader reader = null;

            try
            {
                string fileName = System.Windows.Forms.Application.StartupPath + "\\client.pack";
                stream = File.OpenRead(fileName);
                reader = new StreamReader(stream);
                ClientId = int.Parse(reader.ReadLine());
                int strLen = int.Parse(reader.ReadLine());
                Pass = new byte[strLen];
                for (int i = 0; i < strLen; i++)
                    Pass[i] = (byte)reader.Read();
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Cannot load client pack. Client will close! Error message: \r\n" + ex.Message);
                System.Environment.Exit(-1);
            }
            finally
            {
                if (reader != null)
                    reader.Close();

                if (stream != null)
                    stream.Close();
            }
        }
        
        /// <summary>
        /// Static initialisers run in textual order, so UploadPath must stay above SsiPath, which
        /// is built from it.
        /// </summary>
        internal static string UploadPath = System.Windows.Forms.Application.StartupPath  + "\\Uploads\\";
        internal static string SsiPath = UploadPath + "client.ssi";
        internal static ServerSynchroInfo Ssi = new ServerSynchroInfo();
        internal static ClientSynchroInfo clientSynchroInfo;

        internal static LogContentPlayed logContentPlayed;
        internal static LogErrors logErrors;
        internal static LogMonitorStatus logMonitorStatus;

        /// <summary>
        /// Runs the Windows shutdown command with /r, restarting the machine rather than only this
        /// process.
        /// </summary>
        internal static void ClientRestart()
        {
                System.Diagnostics.Process.Start("ShutDown", "/r");
        }



        /// <summary>
        /// Loads a new ServerSynchroInfo from SsiPath, the file FilesReceiver writes when an ssi
        /// upload is verified.
        /// </summary>
        internal static void LoadSsi()
        {
            Ssi = new ServerSynchroInfo();
            Ssi.Load(SsiPath);
        }
    }

    class FilesReceiver
    {
        const int Port = 444;
        TcpListener listener;

        public FilesReceiver()
        {
        }

        public event EventHandler SsiReceived;

        protected virtual void OnSsiReceived()
        {
            if (SsiReceived != null)
                SsiReceived(this, new EventArgs());
        }

        /// <summary>
        /// Blocks the calling thread. It listens on the last address resolved for the host name and
        /// polls every 10 ms until Stop clears work, then stops the listener. Connections are
        /// handled one at a time; an exception is logged and the loop goes on.
        /// </summary>
        public void Start()
        {
            IPAddress[] adresses = Dns.GetHostAddresses(Dns.GetHostName());
            IPAddress ip = adresses[adresses.Count() - 1];

            listener = new TcpListener(ip, Port);

            listener.Start(); work = true;
            
            while (work)
            {
                if (listener.Pending())
                {
                    TcpClient client = null;
                    Stream file = null;
                    try
                    {
                        client = listener.AcceptTcpClient();

                        NetworkStream stream = client.GetStream();

                        // Password frame: one length byte, then that many bytes. A wrong length or
                        // any differing byte closes the stream without a reply; the finally block
                        // still closes the client.
                        byte passLength = (byte)stream.ReadByte();
                        byte[] passBytes = new byte[passLength];

                        stream.Read(passBytes, 0, passLength);

                        if (ClientStatics.Pass.Length != passLength)
                        {
                            stream.Close();
                            continue;
                        }
                        bool passMatches = true;
                        for (int i = 0; i < passLength; i++)
                        {
                            if (ClientStatics.Pass[i] != passBytes[i])
                            {
                                passMatches = false;
                                break;
                            }
                        }

                        if (!passMatches)
                        {
                            stream.Close();
                            continue;
                        }

                        byte extLen = (byte)stream.ReadByte();
                        byte[] extBytes = new byte[extLen];

                        int read = stream.Read(extBytes, 0, extLen);

                        if (read != extLen)
                        {
                            stream.Close();
                            continue;
                        }

                        string ext = System.Text.Encoding.ASCII.GetString(extBytes, 0, read);

                        // These 20 bytes serve twice: as the file name (through ToFileName) for
                        // any extension but "ssi", and as the expected hash checked after the body
                        // arrives.
                        byte[] fileName = new byte[20];

                        stream.Read(fileName, 0, 20);

                        string sFileName = string.Empty;

                        if (ext == "ssi")
                            sFileName = "client.ssi";
                        else
                            sFileName = fileName.ToFileName() + "." + ext;

                        // Both the final name and the "_" temporary name must resolve inside
                        // UploadPath.
                        if (!StaysInUploadFolder(sFileName))
                        {
                            stream.Close();
                            continue;
                        }

                        // Big-endian size: bytes 0,0,1,2 give ((0*256+0)*256+1)*256+2 = 258. A
                        // first byte of 128 or more overflows to a negative int, so the loop below
                        // copies nothing.
                        byte[] fileSize = new byte[4];

                        stream.Read(fileSize, 0, 4);

                        int size = fileSize[0] * 256;
                        size += fileSize[1];
                        size *= 256;
                        size += fileSize[2];
                        size *= 256;
                        size += fileSize[3];

                        byte[] buffer = new byte[256];

                        // OpenWrite does not truncate, so deleting first keeps stale bytes from a
                        // longer earlier file out of the hash.
                        File.Delete(ClientStatics.UploadPath + "_" + sFileName);

                        file = File.OpenWrite(ClientStatics.UploadPath + "_" + sFileName);

                        // Copies at most 256 bytes per read; a read of 0 means the sender closed,
                        // and the partial file still goes to the hash check.
                        while (size > 0)
                        {
                            read = stream.Read(buffer, 0, size > 256 ? 256 : size);
                            if (read == 0)
                                break;
                            size -= read;
                            file.Write(buffer, 0, read);
                        }

                        file.Close();

                        file = File.OpenRead(ClientStatics.UploadPath + "_" + sFileName);

                        SHA1CryptoServiceProvider csp = new SHA1CryptoServiceProvider();

                        // Reopening hashes exactly what reached disk; the first 20 bytes of the
                        // ToMyHash result are compared with the name field.
                        byte[] hash = csp.ComputeHash(file).ToMyHash();

                        file.Close();

                        bool hashDiffers = false;

                        for (int i = 0; i < fileName.Length; i++)
                        {
                            if (fileName[i] != hash[i])
                            {
                                hashDiffers = true;
                                break;
                            }
                        }

                        // Reply 255 means rejected and deleted, 0 accepted. An accepted file
                        // replaces an existing one only when it is client.ssi; otherwise the
                        // existing file stays and so does the "_" copy.
                        if (hashDiffers)
                        {
                            File.Delete(ClientStatics.UploadPath + "_" + sFileName);

                            stream.WriteByte(255);
                        }
                        else
                        {
                            if (!File.Exists(ClientStatics.UploadPath + sFileName) || sFileName == "client.ssi")
                            {
                                File.Delete(ClientStatics.UploadPath + sFileName);
                                File.Move(ClientStatics.UploadPath + "_" + sFileName, ClientStatics.UploadPath + sFileName);
                            }

                            stream.WriteByte(0);
                        }

                        stream.Close();

                        // Handlers run on this listener thread after the stream is closed, so the
                        // next connection waits for them.
                        if(!hashDiffers && ext == "ssi")
                            OnSsiReceived();
                        }
                    catch (Exception ex)
                    {
                        CommonStatics.logErrors.Add("Files Receiver", ex);
                    }
                    finally
                    {
                        if (file != null)
                            file.Close();

                        if (client != null)
                            client.Close();
                    }
                }

                Thread.Sleep(10);
            }

            listener.Stop();
        }

        bool work;

        /// <summary>
        /// Requires the resolved parent directory to equal the upload folder, ignoring case:
        /// "..\x.txt" resolves one level up and "sub\x.txt" one level down, so both fail; only a
        /// plain name passes.
        /// </summary>
        private static bool StaysInUploadFolder(string fileName)
        {
            string baseDir = Path.GetFullPath(ClientStatics.UploadPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            foreach (string name in new[] { fileName, "_" + fileName })
            {
                string full = Path.GetFullPath(Path.Combine(baseDir, name));
                if (!string.Equals(Path.GetDirectoryName(full), baseDir, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only clears the flag; Start sees it within about 10 ms after the current connection
        /// ends.
        /// </summary>
        public void Stop()
        {
            work = false;
        }
    }
}
