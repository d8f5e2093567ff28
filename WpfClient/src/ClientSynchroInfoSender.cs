/*
 * Saves a snapshot of the client's sync info to a temporary file, uploads that file to a direct
 * TCP server, a web server or both, and then deletes it. The constructor writes the snapshot, so
 * an instance must be created before Start is called. Each route has a retry wrapper that calls
 * its single-attempt method until that method returns true or the retries are used up. The direct
 * route sends the server password, a hash of the file, a 4-byte size and the file body, then reads
 * a one-byte reply.
 */
using System.Security.Cryptography;
using System.IO;
using Structures;
using System.Net.Sockets;
using System.Net;

namespace WpfClient
{
    public class ClientSynchroInfoSender
    {
        string tempFileName = "sync.tmp";
        public ClientSynchroInfoSender()
        {
            ClientStatics.clientSynchroInfo.Save(tempFileName);
        }

        public void Start()
        {
            if (CommonStatics.ServerIp.Length > 0)
            {
                SendDirectly(3);
            }

            if (CommonStatics.WebServerPath.Length > 0)
            {
                SendToWebServer(3);
            }

            File.Delete(tempFileName);
        }

        /// <summary>
        /// Stops at the first successful upload. With retries = 3, at most three attempts are made.
        /// </summary>
        public void SendToWebServer(int retries)
        {
            for (int i = 0; i < retries && !SendToWebServer(); i++);
        }

        public bool SendToWebServer()
        {
            try
            {
                WebClient client = new WebClient();
                // The query carries the client id and the server password after it passes through
                // CommonStatics.ToFileName. Any exception, such as a network or HTTP error, turns
                // into a false result.
                client.UploadFile(
                    CommonStatics.WebServerPath + "?action=client&clientid=" + ClientStatics.ClientId.ToString()
               + "&pass=" + CommonStatics.ToFileName(CommonStatics.ServerPass), tempFileName);
            }
            catch
            {
                return false;
            }

            return true;

        }

        public void SendDirectly(int retries)
        {
            for (int i = 0; i < retries && !SendDirectly(); i++) ;
        }

        public bool SendDirectly()
        {
            Stream fileStream = null;
            TcpClient link = null;
            try
            {

                // The file is read twice: once to hash it and once to send it.
                fileStream = File.OpenRead(tempFileName);

                long size = fileStream.Length;
                if (size > int.MaxValue)
                {
                    throw new System.Exception("File too large");
                }

                int filesize = (int)size;

                SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
                byte[] hash = CommonStatics.ToMyHash(sha.ComputeHash(fileStream));

                // ComputeHash reads the stream to its end, so the file is reopened to send the
                // body from the start.
                fileStream.Close();
                fileStream = File.OpenRead(tempFileName);

                link = new TcpClient(CommonStatics.ServerIp, 333);
                Stream networkStream = link.GetStream();

                // The password is sent with a single length byte in front, so only its length
                // modulo 256 is encoded.
                networkStream.WriteByte((byte)CommonStatics.ServerPass.Length);
                networkStream.Write(CommonStatics.ServerPass, 0, CommonStatics.ServerPass.Length);

                networkStream.Write(hash, 0, hash.Length);

                // Encodes the size big-endian, most significant byte first. For example, 300 bytes
                // gives 300 % 256 = 44 in byte 3 and 1 in byte 2, so the bytes are {0, 0, 1, 44}.
                int remaining = filesize;
                byte[] sizeBytes = new byte[4];
                sizeBytes[3] = (byte)(remaining % 256);
                remaining /= 256;
                sizeBytes[2] = (byte)(remaining % 256);
                remaining /= 256;
                sizeBytes[1] = (byte)(remaining % 256);
                remaining /= 256;
                sizeBytes[0] = (byte)remaining;
                networkStream.Write(sizeBytes, 0, 4);
                byte[] buffer = new byte[256];
                int read = 256;
                // Copies the file in 256-byte chunks and stops after the first read that returns
                // fewer than 256 bytes.
                while (read == 256)
                {
                    read = fileStream.Read(buffer, 0, read);

                    networkStream.Write(buffer, 0, read);
                }

                fileStream.Close();

                // The server confirms with a single byte, and only 0 counts as success. A closed
                // connection gives -1 from ReadByte, which is treated as a failure.
                int response = networkStream.ReadByte();

                networkStream.Close();

                if (response != 0)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                if (fileStream != null)
                    fileStream.Close();

                if (link != null)
                    link.Close();
            }
            return true;
        }
    }
}
