using System;
using System.Collections.Generic;
using System.Windows.Forms;

/*
 * VelsaZo downloads the latest update zip, verifies its
 * digital signature and extracts that zip on to the
 * current folder.
 * 
 * It also includes methods to aid in setting Vista's extra User Access Control
 * settings for buttons.
 */

namespace VelsaZo
{
    /// <summary>
    /// Parses the command line, restarts elevated when the run will install, and allows one running
    /// instance per session.
    /// </summary>
    static class Program
    {
        public static string[] Arguments { get; private set; }

        private static bool newMutexCreated;
        private static System.Threading.Mutex _mutex;
        private static bool NewMutexCreated {
            get { return newMutexCreated; }
            set { newMutexCreated = value; }
        }

        public static string Url { get; private set; }
        public static string Filename { get; private set; }
        // Either
        //		no arguments - standalone update application, redownload the installation zip from
        //		the standard location and install.
        //
        // Or
        //
        //		/create (filename) - will create the update zip (filename) from the current files in the
        //		source directory.
        //
        //		(url) (filename) - download from the URL, download, verify and install (filename) in the
        //		main directory.

        [STAThread]
        static void Main(string[] args)
        {
            Arguments = args;
            NewMutexCreated = false;
            // Installing (no arguments, or a URL and a file name) writes into the program folder
            // and needs admin rights. /create only reads local files and runs unelevated. The
            // elevated copy gets the same arguments, and this process ends.
            if (Arguments.Length == 0 ||
                (Arguments.Length == 2 && !args[0].ToLower().Equals("/create")))
            {
                // If arguments is empty or the first argument is not /create, we'll need to
		        // do things that require admin access.
                if (!VistaSecurity.IsAdmin)
                {
                    VistaSecurity.RestartElevated(args, false);
                    return;
                }
            }
            // Every file name used later is relative, so the working directory is pinned to the
            // executable's folder, whatever folder the program was started from.
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath));
            // The Local\ prefix puts the mutex in the session namespace, so only instances in the
            // same session exclude each other.
            String mutexName = "Local\\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;


            // This prevents multiple instances from updating at the same time.
            try
            {
                // Ownership isn't requested; newMutexCreated alone says whether this process made
                // the mutex. The static field keeps the mutex referenced for the whole run.
                _mutex = new System.Threading.Mutex(false, mutexName, out newMutexCreated);
                
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + "\n\n" + e.StackTrace + "\n\nApplication Exiting...", "Exception thrown");
                Application.Exit();
            }

            // When another instance already created the mutex, this one exits without showing
            // anything.
            if (NewMutexCreated)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                
                // If only two arguments and the first argument is /create, we'll create the zip
                // file (2nd argument)
                if (Arguments.Length == 2)
                {
                    if (Arguments[0].ToLower().Equals("/create"))
                    {
                        Filename = Arguments[1];
                        MakeZip();
                    }
                    else {
                        ProcessArguments();
                        Application.Run(new UpdaterForm(Url, Filename));
                    }
                    
                    return;
                }

                Application.Run(new UpdaterForm());
            }
        }
        private static bool ProcessArguments()
        {
            if (Arguments.Length == 2)
            {
                Url = Arguments[0];
                Filename = Arguments[1];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the update from four fixed files in the current folder. SignZip adds the checksum
        /// and signature entries, so the zip is saved only when signing succeeded. update.temp is
        /// the intermediate copy that SignZip leaves behind.
        /// </summary>
        private static void MakeZip()
        {
            if (System.IO.File.Exists(Filename)) {
                System.IO.File.Delete(Filename);
            }
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile()) {
                zip.AddFile("KeyboardOverdrive.exe");
                zip.AddFile("KeyboardOverdriveLib.dll");
                zip.AddFile("lua51.dll");
                zip.AddFile("LuaInterface.dll");
                if (SignZip(zip))
                    zip.Save(Filename);
                System.IO.File.Delete("update.temp");
            }
        }

        /// <summary>
        /// Reads a full RSA key as one XML line from update.key and writes its public half to
        /// update.pub. Without update.key this returns null, so the call in SignZip throws, the
        /// error is shown and no zip is saved.
        /// </summary>
        private static System.Security.Cryptography.RSACryptoServiceProvider GetCryptoService() {
            System.Security.Cryptography.RSACryptoServiceProvider cryptoService = null;
            if (System.IO.File.Exists("update.key"))
            {
                System.IO.StreamReader sr = System.IO.File.OpenText("update.key");
                string keyString = sr.ReadLine();
                cryptoService = new System.Security.Cryptography.RSACryptoServiceProvider();
                cryptoService.FromXmlString(keyString);
                sr.Close();
                System.IO.FileInfo fileinfo = new System.IO.FileInfo("update.pub");
                System.IO.StreamWriter sw = fileinfo.CreateText();
                sw.WriteLine(cryptoService.ToXmlString(false));
                sw.Close();
            }

            return cryptoService;
        }

        /// <summary>
        /// Only the CRC list is signed, using RSA with SHA-1. The CRCs are taken before checksum
        /// and signature are added, so those two entries are never in the list; VerifyChecksumBytes
        /// skips the same two names.
        /// </summary>
        private static bool SignZip(Ionic.Zip.ZipFile zip) {
            System.Security.Cryptography.RSACryptoServiceProvider cryptoService = GetCryptoService();
            try
            {
                uint[] crcValues = GetCrcValues(zip);
                byte[] crcData = GetBytes(crcValues);
                byte[] hashValue = cryptoService.SignData(crcData, new System.Security.Cryptography.SHA1CryptoServiceProvider());
                zip.AddEntry("checksum", crcData);
                zip.AddEntry("signature", hashValue);
                return true;
            }
            catch (Exception e) {
                System.Windows.Forms.MessageBox.Show(e.Message + System.Environment.NewLine + e.StackTrace, e.GetType().ToString());
                return false;
            }
        }

        private static uint[] GetCrcValues(Ionic.Zip.ZipFile zip) {
            // Entry CRCs are known only once the archive is written, so it is saved to update.temp
            // and read back. The CRCs come in that archive's entry order.
            zip.Save("update.temp"); // now the entries are available
            List<uint> crcs;
            using (Ionic.Zip.ZipFile zip1 = new Ionic.Zip.ZipFile("update.temp")) {
                crcs = new List<uint>();
                foreach (Ionic.Zip.ZipEntry e in zip1) {
                    crcs.Add((uint)e.Crc);
                }
            }
            return crcs.ToArray();
        }

        /// <summary>
        /// Packs each value little-endian, 4 bytes apiece: 0x12345678 becomes 78 56 34 12. This
        /// must match UpdaterForm.GetBytes, or verification fails.
        /// </summary>
        private static byte[] GetBytes(uint[] integers) {
            byte[] bytes = new byte[integers.Length * 4];

            for (int i = 0; i < integers.Length; i++) {
                int idx = i * 4;
                for (int j = 0; j < 4; j++) {
                    bytes[idx + j] = (byte)((integers[i] >> (j * 8)) & 0xff);
                }
            }
            return bytes;
        }
    }
}
