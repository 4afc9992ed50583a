/*
 * Drives the VelsaZo updater end to end on a copy of the built installation. CreateUpdate runs the
 * packer under mono to produce a signed update.zip, and Serve answers one HTTP request from a
 * loopback port. RunUpdater runs UpdaterForm on the message loop while a timer closes each message
 * box and records its title. Other tests call the private VerifyChecksumBytes and DoInstall
 * through reflection on zips built in memory. The helpers change the process's current directory
 * and read Application.OpenForms, and test parallelization is turned off for the assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ionic.Zip;
using VelsaZo;
using Xunit;

namespace Tests
{
    public class VelsaZoTests
    {
        /// <summary>
        /// The four files an update carries, in the order the zip must list them.
        /// </summary>
        private static readonly string[] Packed = { "KeyboardOverdrive.exe", "KeyboardOverdriveLib.dll", "lua51.dll", "LuaInterface.dll" };

        /// <summary>
        /// A temporary copy of the installation folder that the build leaves in bin/.
        /// </summary>
        private static string CopyInstallation()
        {
            // Four levels up from the test's base directory is taken as the folder that holds bin.
            string installation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "bin");
            // A new GUID-named folder on every call keeps tests from sharing files.
            string dir = Path.Combine(Path.GetTempPath(), "velsazo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(installation))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            return dir;
        }

        /// <summary>
        /// Runs "mono VelsaZo.exe /create update.zip" in dir with a new key.
        /// </summary>
        private static void CreateUpdate(string dir)
        {
            // A new 1024-bit key pair is written as XML with its private part for the packer to
            // read as update.key; the create test then reads the public half from update.pub.
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(1024);
            File.WriteAllText(Path.Combine(dir, "update.key"), key.ToXmlString(true));
            using (Process process = Process.Start(new ProcessStartInfo("mono", "VelsaZo.exe /create update.zip") { WorkingDirectory = dir, UseShellExecute = false }))
            {
                // Waits at most 60 seconds, then requires exit code 0.
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        /// <summary>
        /// Answers one request on a loopback port with body, or with 404 when body is null.
        /// </summary>
        private static string Serve(byte[] body)
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint to
            // build the URL.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream);
                    // Reads request lines up to the blank line that ends the headers, or up to the
                    // end of the stream; the request itself is not used.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string head = body == null ? "HTTP/1.1 404 Not Found\r\nContent-Length: 0" : "HTTP/1.1 200 OK\r\nContent-Length: " + body.Length;
                    // Content-Length together with Connection: close tells the client where the
                    // body ends; a null body sends no bytes.
                    byte[] bytes = Encoding.ASCII.GetBytes(head + "\r\nConnection: close\r\n\r\n").Concat(body ?? new byte[0]).ToArray();
                    stream.Write(bytes, 0, bytes.Length);
                }
                // The listener stops after one answer, so each URL serves a single request.
                listener.Stop();
            });
            return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/update.zip";
        }

        /// <summary>
        /// Runs the updater's form in dir as Program does, closing each message box it shows. Returns
        /// their titles, and "still running" if the updater had to be closed after 30 seconds.
        /// </summary>
        private static List<string> RunUpdater(string dir, string url)
        {
            string current = Directory.GetCurrentDirectory();
            // The download name is relative, so the current directory is moved to the copy while
            // the updater runs and restored afterwards.
            Directory.SetCurrentDirectory(dir);
            List<string> titles = new List<string>();
            UpdaterForm updater = new UpdaterForm(url, "download.zip");
            DateTime deadline = DateTime.Now.AddSeconds(30);
            // A WinForms timer ticks on the UI thread, so it can find and close the message boxes
            // the updater shows while Application.Run is looping.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += delegate
                {
                    // Every open form other than the updater is taken as a message box; ToList
                    // copies the forms first, because Close changes Application.OpenForms during
                    // the loop.
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != updater).ToList())
                    {
                        titles.Add(box.Text);
                        box.Close();
                    }
                    // Past the 30-second deadline the list records still running and the updater
                    // is closed, so a title comparison fails instead of the test hanging.
                    if (DateTime.Now > deadline)
                    {
                        titles.Add("still running");
                        updater.Close();
                    }
                };
                timer.Start();
                Application.Run(updater);
            }
            Directory.SetCurrentDirectory(current);
            return titles;
        }

        /// <summary>
        /// Puts a small program in place of KeyboardOverdrive.exe that leaves a file "restarted".
        /// </summary>
        private static void ReplaceKeyboardOverdrive(string dir)
        {
            string program = Path.Combine(dir, "KeyboardOverdrive.exe");
            // touch creates restarted in whatever working directory the updater starts the program
            // with, and Restarted looks for it in the copy's folder.
            File.WriteAllText(program, "#!/bin/sh\ntouch restarted\n");
            // chmod +x makes the script executable so it can be started directly.
            Process.Start("chmod", "+x " + program).WaitForExit();
        }

        private static bool Restarted(string dir)
        {
            // Polls up to 50 times, 100 ms apart, about five seconds in all, since the file can
            // appear after the updater returns.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(dir, "restarted")); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(Path.Combine(dir, "restarted"));
        }

        private static MemoryStream Zip(params string[] names)
        {
            MemoryStream stream = new MemoryStream();
            using (ZipFile zip = new ZipFile())
            {
                foreach (string name in names)
                {
                    // Each entry holds "new " plus its name, which the install test reads back.
                    zip.AddEntry(name, Encoding.ASCII.GetBytes("new " + name));
                }
                zip.Save(stream);
            }
            // Rewound so ZipFile.Read starts from the first byte.
            stream.Position = 0;
            return stream;
        }

        [Fact]
        public void CreatePacksTheFourFilesWithTheirChecksumAndASignatureThatVerifies()
        {
            string dir = CopyInstallation();
            CreateUpdate(dir);

            using (ZipFile zip = ZipFile.Read(Path.Combine(dir, "update.zip")))
            {
                // The four packed files come first in a fixed order, with checksum and signature
                // last.
                Assert.Equal(Packed.Concat(new[] { "checksum", "signature" }), zip.Select(e => e.FileName));
                byte[] checksum = Extract(zip["checksum"]);
                // The checksum is each packed file's CRC-32 as four bytes, joined in the same
                // order, so four files give 16 bytes.
                Assert.Equal(Packed.SelectMany(name => BitConverter.GetBytes(zip[name].Crc)), checksum);
                RSACryptoServiceProvider pub = new RSACryptoServiceProvider();
                pub.FromXmlString(File.ReadAllText(Path.Combine(dir, "update.pub")));
                // The signature is an RSA signature over the checksum bytes with SHA-1, checked
                // with the public key.
                Assert.True(pub.VerifyData(checksum, new SHA1CryptoServiceProvider(), Extract(zip["signature"])));
            }
            // The packer leaves no update.temp behind.
            Assert.False(File.Exists(Path.Combine(dir, "update.temp")));
        }

        private static byte[] Extract(ZipEntry entry)
        {
            MemoryStream stream = new MemoryStream();
            entry.Extract(stream);
            return stream.ToArray();
        }

        [Fact]
        public void AnUpdateSignedWithAnotherKeyOrNoZipIsRefusedRemovedAndTheProgramRestarted()
        {
            string staging = CopyInstallation();
            // lua51.dll differs in the staging copy, so an install would show in the other copy.
            File.WriteAllText(Path.Combine(staging, "lua51.dll"), "newer lua51.dll");
            CreateUpdate(staging);
            string dir = CopyInstallation();
            ReplaceKeyboardOverdrive(dir);
            // The update is signed with a key made for the staging copy only, not for the copy
            // being updated.
            string url = Serve(File.ReadAllBytes(Path.Combine(staging, "update.zip")));

            // Exactly one message box is shown, titled Error.
            Assert.Equal(new[] { "Error" }, RunUpdater(dir, url));

            // A refused update leaves nothing behind: the download is deleted, lua51.dll keeps its
            // old contents and no checksum is extracted, yet the program is started again.
            Assert.False(File.Exists(Path.Combine(dir, "download.zip")));
            Assert.NotEqual("newer lua51.dll", File.ReadAllText(Path.Combine(dir, "lua51.dll")));
            Assert.False(File.Exists(Path.Combine(dir, "checksum")));
            Assert.True(Restarted(dir));

            File.Delete(Path.Combine(dir, "restarted"));
            // A body that is not a zip takes the same path: one Error box, the download removed,
            // the program restarted.
            Assert.Equal(new[] { "Error" }, RunUpdater(dir, Serve(Encoding.ASCII.GetBytes("<html>Not found</html>"))));
            Assert.False(File.Exists(Path.Combine(dir, "download.zip")));
            Assert.True(Restarted(dir));
        }

        [Fact]
        public void AFailedDownloadEndsTheUpdaterAfterItsMessage()
        {
            string dir = CopyInstallation();
            ReplaceKeyboardOverdrive(dir);

            // A 404 ends the updater after its Error box without restarting the program, unlike a
            // refused update.
            Assert.Equal(new[] { "Error" }, RunUpdater(dir, Serve(null)));
            Assert.False(Restarted(dir));
        }

        [Fact]
        public void TheChecksumMustListEveryFileAndNothingElseBesideASignature()
        {
            MethodInfo verify = typeof(UpdaterForm).GetMethod("VerifyChecksumBytes", BindingFlags.NonPublic | BindingFlags.Instance);
            UpdaterForm updater = new UpdaterForm("http://127.0.0.1/", "download.zip");
            Func<string[], string[], bool> check = (entries, listed) =>
            {
                using (ZipFile zip = ZipFile.Read(Zip(entries)))
                {
                    // Each listed name's CRC comes from a one-entry zip of that name, which
                    // matches the tested zip's entry because Zip gives equal content for equal
                    // names.
                    byte[] checksum = listed.SelectMany(name => BitConverter.GetBytes(ZipFile.Read(Zip(name))[name].Crc)).ToArray();
                    return (bool)verify.Invoke(updater, new object[] { zip, checksum });
                }
            };

            // Only this case passes: the list covers every entry except checksum and signature,
            // and both of those entries exist. A file left off the list, a listed file not in the
            // zip, or a missing checksum or signature entry each fail.
            Assert.True(check(new[] { "a.dll", "b.dll", "checksum", "signature" }, new[] { "a.dll", "b.dll" }));
            Assert.False(check(new[] { "a.dll", "b.dll", "checksum", "signature" }, new[] { "a.dll" }));
            Assert.False(check(new[] { "a.dll", "checksum", "signature" }, new[] { "a.dll", "b.dll" }));
            Assert.False(check(new[] { "a.dll", "signature" }, new[] { "a.dll" }));
            Assert.False(check(new[] { "a.dll", "checksum" }, new[] { "a.dll" }));
        }

        [Fact]
        public void TheInstallExtractsEveryEntryButTheSignatureOverOlderFiles()
        {
            string dir = CopyInstallation();
            // The download holds two libraries plus checksum and signature entries; no real
            // signature is needed, since DoInstall is called on its own.
            File.WriteAllBytes(Path.Combine(dir, "download.zip"), Zip("KeyboardOverdriveLib.dll", "lua51.dll", "checksum", "signature").ToArray());
            string current = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                UpdaterForm updater = new UpdaterForm("http://127.0.0.1/", "download.zip");
                // DoInstall is private and reads download.zip from the current directory, which is
                // set to the copy.
                typeof(UpdaterForm).GetMethod("DoInstall", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(updater, null);
            }
            finally
            {
                Directory.SetCurrentDirectory(current);
            }

            Assert.Equal("new KeyboardOverdriveLib.dll", File.ReadAllText(Path.Combine(dir, "KeyboardOverdriveLib.dll")));
            Assert.Equal("new lua51.dll", File.ReadAllText(Path.Combine(dir, "lua51.dll")));
            // The checksum entry is written into the folder like the libraries; only the signature
            // is left out.
            Assert.Equal("new checksum", File.ReadAllText(Path.Combine(dir, "checksum")));
            Assert.False(File.Exists(Path.Combine(dir, "signature")));
        }

        [Fact]
        public void SetButtonShieldRunsOnAShownButton()
        {
            using (Form form = new Form())
            {
                Button button = new Button();
                form.Controls.Add(button);
                form.Show();

                // The test checks only that the call runs on a shown button and that the button
                // ends up with FlatStyle.System.
                VistaSecurity.SetButtonShield(button, true);

                Assert.Equal(FlatStyle.System, button.FlatStyle);
            }
        }
    }
}
