/*
 * Tests CommonStatics and AllDevicesInfo: reading the server and web-server pack files beside the
 * program, turning a byte hash into a file name, and listing capture devices with or without their
 * capabilities.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using DirectX.Capture;
using Structures;
using Xunit;

namespace Tests
{
    public class CommonStaticsTests
    {
        [Fact]
        public void PacksBesideTheProgramGiveTheServersAddressesAndPass()
        {
            string serverPack = Path.Combine(Application.StartupPath, "server.pack");
            string webServerPack = Path.Combine(Application.StartupPath, "webserver.pack");
            try
            {
                // Per the asserts, the first line becomes ServerIp and the pass gives back
                // "ab\ncd" with its inner line break kept. The web pack's trailing "\r\n" must not
                // reach WebServerPath.
                File.WriteAllText(serverPack, "localhost\r\n5\r\nab\ncd");
                File.WriteAllText(webServerPack, "http://localhost/upload.php\r\n");

                CommonStatics.LoadServerPack();
                CommonStatics.LoadWebServerPack();

                Assert.Equal("localhost", CommonStatics.ServerIp);
                Assert.Equal("ab\ncd", CommonStatics.ServerPass.ToFileName());
                Assert.Equal("http://localhost/upload.php", CommonStatics.WebServerPath);
            }
            finally
            {
                File.Delete(serverPack);
                File.Delete(webServerPack);
                // These are static, so they are cleared to keep later tests from seeing the pack
                // values.
                CommonStatics.ServerIp = CommonStatics.WebServerPath = string.Empty;
            }
        }

        [Fact]
        public void AHashNameIsTwentyLettersOrDigits()
        {
            byte[] hash = new SHA1CryptoServiceProvider().ComputeHash(Encoding.ASCII.GetBytes("movie"));

            string name = hash.ToMyHash().ToFileName();

            Assert.Equal(20, name.Length);
            Assert.True(name.All(char.IsLetterOrDigit));
            // Worked example: 0 gives '0', 35 gives 'z', 36 gives '0' again and 255 gives '3'.
            // This fits each byte taken modulo 36 over the digits and then the letters a to z, one
            // character per byte.
            Assert.Equal("0z03", new byte[] { 0, 35, 36, 255 }.ToMyHash().ToFileName());
        }

        [Fact]
        public void AllDevicesInfoListsEachCaptureDevice()
        {
            // Filters keeps its lists in static fields, so what is added here is what
            // AllDevicesInfo lists; the finally block takes it out again.
            Filters filters = new Filters();
            Filter camera = new Filter("camera", "@device:camera");
            Filter lineIn = new Filter("line in", "@device:line");
            filters.VideoInputDevices.Add(camera);
            filters.AudioInputDevices.Add(lineIn);
            try
            {
                // With false, only names and monikers are filled. With true, video and audio
                // entries also carry capabilities. Video devices come first.
                AllDevicesInfo names = new AllDevicesInfo(false);
                names.Load();
                AllDevicesInfo details = new AllDevicesInfo(true);
                details.Load();

                VideoDeviceInfo video = (VideoDeviceInfo)names.Devices[0];
                Assert.Equal("@device:camera", video.deviceMonikerString);
                Assert.Null(video.videoCapabilities);
                Assert.Equal("line in", names.Devices[1].deviceName);
                Assert.NotNull(((VideoDeviceInfo)details.Devices[0]).videoCapabilities);
                Assert.NotNull(((AudioDeviceInfo)details.Devices[1]).audioCapabilities);
            }
            finally
            {
                filters.VideoInputDevices.Remove(camera);
                filters.AudioInputDevices.Remove(lineIn);
            }
        }
    }
}
