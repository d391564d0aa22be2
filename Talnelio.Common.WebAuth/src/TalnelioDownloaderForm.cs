/*
 * Modal dialog that downloads one file with WebClient and shows its progress. It closes itself
 * with DialogResult OK on success, or Abort on an error or cancellation. The two-argument
 * constructor starts the download before the caller shows the form, and the caller's ShowDialog
 * then blocks until Client_DownloadFileCompleted closes it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace Talnelio.Common.WebAuth
{
    public class TalnelioDownloaderForm : Form
    {
        private readonly WebClient _client;

        private System.ComponentModel.IContainer components;

        private Label progressTextLabel;
        private ProgressBar progressBarDownload;
        private Label labelLinkAddress;
        private FlowLayoutPanel flowLayoutPanel1;

        public TalnelioDownloaderForm()
        {
            InitializeComponent();

            _client = new WebClient();
        }

        public TalnelioDownloaderForm(string address, string fileName) : this()
        {
            Text = $"Downloading {fileName}";
            labelLinkAddress.Text = address;
            // The download begins here, so a caller only needs to show the form and read its
            // result.
            Download(address, fileName);
        }

        public void Download(string address, string fileName)
        {
            _client.DownloadProgressChanged += Client_DownloadProgressChanged;
            _client.DownloadFileCompleted += Client_DownloadFileCompleted;
            _client.DownloadFileAsync(new Uri(address), fileName);
        }

        private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download closes the form with Abort, so the caller does not use the file.
            bool failed = e.Error != null || e.Cancelled;
            progressTextLabel.Text = failed ? @"Download failed" : @"Download complete";
            DialogResult = failed ? DialogResult.Abort : DialogResult.OK;
            // The client is released here because Dispose disposes only components, not _client.
            _client.Dispose();

            Close();
        }

        private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progressTextLabel.Text =
                $"Downloading ({e.BytesReceived.GetReadableSize()} / {e.TotalBytesToReceive.GetReadableSize()})";
            // ProgressPercentage runs from 0 to 100, matching the progress bar's default range.
            progressBarDownload.Value = e.ProgressPercentage;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; the link label's sample text is replaced by the real address in the
        /// two-argument constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.progressTextLabel = new System.Windows.Forms.Label();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.labelLinkAddress = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progressTextLabel
            // 
            this.progressTextLabel.AutoEllipsis = true;
            this.progressTextLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.progressTextLabel.Location = new System.Drawing.Point(3, 3);
            this.progressTextLabel.Margin = new System.Windows.Forms.Padding(3);
            this.progressTextLabel.Name = "progressTextLabel";
            this.progressTextLabel.Size = new System.Drawing.Size(342, 24);
            this.progressTextLabel.TabIndex = 0;
            this.progressTextLabel.Text = "Downloading...";
            this.progressTextLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Location = new System.Drawing.Point(3, 33);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(342, 23);
            this.progressBarDownload.TabIndex = 1;
            // 
            // labelLinkAddress
            // 
            this.labelLinkAddress.AutoEllipsis = true;
            this.labelLinkAddress.AutoSize = true;
            this.labelLinkAddress.Location = new System.Drawing.Point(351, 0);
            this.labelLinkAddress.Name = "labelLinkAddress";
            this.labelLinkAddress.Size = new System.Drawing.Size(412, 13);
            this.labelLinkAddress.TabIndex = 2;
            this.labelLinkAddress.Text = "https://chromedriver.storage.googleapis.com/XX.X.XXXX.XX/chromedriver_win32.zip";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.progressTextLabel);
            this.flowLayoutPanel1.Controls.Add(this.progressBarDownload);
            this.flowLayoutPanel1.Controls.Add(this.labelLinkAddress);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(349, 80);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // TalnelioDownloaderForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(349, 80);
            this.Controls.Add(this.flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "TalnelioDownloaderForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Downloading...";
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
