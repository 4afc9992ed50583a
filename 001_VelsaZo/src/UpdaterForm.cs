/*
 * Downloads an update zip as soon as the form is shown, checks it, installs it into the current
 * folder and then relaunches the main executable. The WebClient's completion event drives the
 * rest: StartInstall calls VerifyDownload, which needs both a "checksum" and a "signature" entry.
 * The CRC of every other entry must appear in the checksum bytes, and an RSA/SHA-1 signature over
 * those bytes must verify against the embedded public key. Only then does DoInstall extract the
 * entries. Filename is shared by every step as the path the zip is written to, read from and
 * finally deleted.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Ionic.Zip;

namespace VelsaZo {
    public class UpdaterForm : Form {
        #region Properties
        private string Filename { get; set; }
        private string Url { get; set; }
        private IContainer components;
        private TextBox textBox1;

        #endregion Properties

        #region Form/Control Events
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Initialize Form
        private void InitializeComponent() {
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Control;
            this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBox1.Location = new System.Drawing.Point(12, 12);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(285, 13);
            this.textBox1.TabIndex = 1000;
            this.textBox1.TabStop = false;
            this.textBox1.WordWrap = false;
            // 
            // UpaterForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(309, 38);
            this.ControlBox = false;
            this.Controls.Add(this.textBox1);
            this.Name = "UpaterForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.UpaterForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Initialize Form

        #endregion Form/Control Events

        #region Constructors

        /// <summary>
        /// With no arguments a fixed zip name and download address are used; the other constructor
        /// takes both from the command line.
        /// </summary>
        public UpdaterForm() {
            InitializeComponent();
            // Must follow InitializeComponent, because the panel copies textBox1's location and
            // size.
            CreateTransparentPanel();

            Filename = "update.zip";
            Url = "http://updates.example/Downloads/update.zip";

            // The download starts from Shown rather than the constructor, so the status text box
            // is already on screen when progress reports arrive.
            Shown += UpdaterForm_Shown;
        }
        public UpdaterForm(string urlLocation, string filename) {
            InitializeComponent();
            CreateTransparentPanel();

            Filename = filename;
            Url = urlLocation;

            Shown += UpdaterForm_Shown;
        }

        #endregion Constructors

        #region Shown/Downloading

        void UpdaterForm_Shown(object sender, EventArgs e) {
            DownloadUpdateFile();
        }

        /// <summary>
        /// The relative path is resolved against the current directory, which Program.Main sets to
        /// the updater's own folder.
        /// </summary>
        private void RestartApplication() {
            System.Diagnostics.Process.Start("KeyboardOverdrive.exe");
            Close();
        }

        /// <summary>
        /// WebClient raises its async events on the synchronization context of the calling thread.
        /// Because DownloadUpdateFile runs on the UI thread, the handlers can set textBox1.Text
        /// directly.
        /// </summary>
        WebClient client;
        private void DownloadUpdateFile() {

            if (System.IO.File.Exists(Filename))
                System.IO.File.Delete(Filename);

            client = new WebClient();

            client.DownloadFileCompleted += client_DownloadFileCompleted;
            client.DownloadProgressChanged += client_DownloadProgressChanged;

            client.DownloadFileAsync(new Uri(Url), Filename);
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            textBox1.Text = "Downloading newest version of VKO... (" + e.ProgressPercentage.ToString() + "% done)";
        }

        #endregion Shown/Downloading

        #region Transparent Panel to Prevent Text highlighting

        /// <summary>
        /// Covering the read-only text box with a transparent panel of the same bounds sends mouse
        /// clicks to the panel, so the status text cannot be selected or highlighted. Select moves
        /// focus away from the text box.
        /// </summary>
        private void CreateTransparentPanel() {
            TransparentPanel _Panel = new TransparentPanel();
            _Panel.Location = textBox1.Location;
            _Panel.Size = textBox1.Size;

            this.Controls.Add(_Panel);
            _Panel.BringToFront();
            _Panel.Select();
        }

        #endregion Transparent Panel to Prevent Text highlighting

        #region Form Load State

        private void UpaterForm_Load(object sender, EventArgs e) {
            textBox1.Text = "Downloading newest version of VKO...";
        }

        #endregion Form Load State

        #region Download Completion/Installation

        /// <summary>
        /// When the download fails, the form closes without going through StartInstall, so the main
        /// executable is not relaunched and the partial file is left at Filename.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            if (e.Error == null) {
                StartInstall();
            } else {
                Visible = false;
                MessageBox.Show("Error downloading the update. The site might be down; please try again later.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                Close();
            }
        }

        /// <summary>
        /// Cleanup and relaunch run whether or not verification passed. The "checksum" file exists
        /// only because DoInstall extracts every entry except "signature".
        /// </summary>
        private void StartInstall() {
            if (VerifyDownload()) {
                DoInstall();
            } else {
                Visible = false;
                MessageBox.Show("The update downloaded was corrupted; it will be removed and not installed. Please try updating again.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }
            if (File.Exists("checksum"))
                File.Delete("checksum");
            if (File.Exists(Filename))
                File.Delete(Filename);
            RestartApplication();
        }

        private void DoInstall() {
            textBox1.Text = "Installing newest version of VKO...";
            const string unpackDirectory = ".";
            // Extraction writes into "." and overwrites existing files, so the zip's entry paths
            // decide which files in the current folder are replaced.
            using (ZipFile zip1 = ZipFile.Read(Filename)) {
                zip1.ExtractProgress += zip1_ExtractProgress;
                foreach (ZipEntry e in zip1) {
                    if (e.FileName.Equals("signature"))
                        continue;
                    e.Extract(unpackDirectory, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }
        void zip1_ExtractProgress(object sender, ExtractProgressEventArgs e) {
            
        }

        #endregion Download Completion/Installation

        #region Verification by RSA/Checksum

        /// <summary>
        /// The checksum holds one 4-byte little-endian CRC per file. For example, with CRCs
        /// 0x11223344 and 0xAABBCCDD the checksum is 44 33 22 11 DD CC BB AA. Each file entry must
        /// match some slot, and afterwards every slot must have been matched. The integer division
        /// ignores trailing bytes, so a 9-byte checksum counts as 2 CRCs.
        /// </summary>
        private bool VerifyChecksumBytes(ZipFile zip, byte[] checksumBytes) {
            bool containsSignature = false;
            bool containsChecksumFile = false;
            int crcCount = checksumBytes.Length / 4;
            bool[] checkVerified = new bool[crcCount];
            
            foreach (ZipEntry e in zip) {
                if (e.FileName.Equals("signature")) {
                    containsSignature = true;
                    continue;
                }
                if (e.FileName.Equals("checksum")) {
                    containsChecksumFile = true;
                    continue;
                }
                // This byte order has to match Program.GetBytes, which builds the checksum from
                // the CRCs when the zip is created.
                byte[] intBytes = GetBytes((uint)e.Crc);
                bool found = false;
                for (int i = 0; i < crcCount; i++) {
                    int idx = i * 4;
                    if (checksumBytes[idx + 0] == intBytes[0] &&
                        checksumBytes[idx + 1] == intBytes[1] &&
                        checksumBytes[idx + 2] == intBytes[2] &&
                        checksumBytes[idx + 3] == intBytes[3])
                    {
                        checkVerified[i] = true;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    return false;
                }
            }
            // This second pass rejects a zip that lacks a file listed in the checksum.
            for (int i = 0; i < crcCount; i++)
            {
                if (!checkVerified[i])
                {
                    return false;
                }
            }
            return containsChecksumFile && containsSignature;
        }

        /// <summary>
        /// Puts the least significant byte first: 0x11223344 becomes 44 33 22 11.
        /// </summary>
        private static byte[] GetBytes(uint intValue) {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++) {
                bytes[i] = (byte) ((intValue >> (i * 8)) & 0xff);
            }
            return bytes;
        }

        /// <summary>
        /// Concatenates the 4-byte little-endian form of each value in order, the same layout
        /// Program.SignZip signs.
        /// </summary>
        private static byte[] GetBytes(uint[] integers) {
            byte[] bytes = new byte[integers.Length * 4];

            for (int i = 0; i < integers.Length; i++) {
                int idx = i * 4;
                for (int j = 0; j < 4; j++) {
                    bytes[idx + j] = (byte) ((integers[i] >> (j * 8)) & 0xff);
                }
            }
            return bytes;
        }

        /// <summary>
        /// The steps are ordered from cheap to costly: a zip format check, then extracting both
        /// special entries, then the CRC comparison, and only then the RSA check. Any failure
        /// returns false before the signature is examined.
        /// </summary>
        private bool VerifyDownload() {
            byte[] signature = null;
            byte[] checksumBytes = null;
            if (!ZipFile.IsZipFile(Filename))
                return false;
            using (ZipFile zip = ZipFile.Read(Filename)) {
                foreach (ZipEntry e in zip) {
                    if (e.FileName.Equals("signature"))
                        signature = ZipFileGetAsBytes(e);
                    if (e.FileName.Equals("checksum"))
                        checksumBytes = ZipFileGetAsBytes(e);
                }
                if (signature == null || checksumBytes == null)
                    return false;
                if (!VerifyChecksumBytes(zip, checksumBytes))
                    return false;
            }
            // This has the XML form written by ToXmlString(false), as Program.GetCryptoService
            // does for update.pub. Verification succeeds only for zips signed with the matching
            // private key.
            const string publicKey = "<RSAKeyValue><Modulus>q7cAFaMQitkjR3tOsZOPEjtzOT3o5bVvxesL1zp8gVK2zZBtLStQ3mlLoI1eYtZe61ChUe4QrbyEcw+LQDYLZCbNP3S7N7XUu2zVpQM9KqVPQ6/l2bdxjzRvS0vaOPjg+4j8shRxOLw98vyFwd9vO8QLPJCUM69DQHJtSihw+d8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

            RSACryptoServiceProvider cryptoService = new RSACryptoServiceProvider();
            cryptoService.FromXmlString(publicKey);
            // VerifyData hashes checksumBytes with SHA-1, as SignZip's SignData does, and returns
            // false on any mismatch.
            return cryptoService.VerifyData(checksumBytes, new SHA1CryptoServiceProvider(), signature);
        }

        private string ZipFileGetAsString(ZipEntry e) {
            MemoryStream stream = new MemoryStream();
            e.Extract(stream);
            byte[] bytes = stream.ToArray();
            return Encoding.ASCII.GetString(bytes);
        }

        /// <summary>
        /// Reads the whole entry into memory, which is enough for the small "checksum" and
        /// "signature" entries.
        /// </summary>
        private byte[] ZipFileGetAsBytes(ZipEntry e)
        {
            MemoryStream stream = new MemoryStream();
            e.Extract(stream);
            return stream.ToArray();
        }

        #endregion Verification by RSA/Checksum

    }
}
