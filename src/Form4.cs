/*
 * Shows a borderless, topmost popup that takes no focus. It is placed at app.windw and closes
 * itself when a timer of app.poptime milliseconds first fires.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    class Form4 : Form
    {
        Label lb = new Label();
        Timer tm = new Timer();
        /// <summary>
        /// The tests use this width to place the popup against the right screen edge.
        /// </summary>
        public int pointx { get { return Width; } }

        public Form4()
        {
            FormBorderStyle = FormBorderStyle.None;
            TopMost = true;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Size = new Size(250, 70);
            lb.Dock = DockStyle.Fill;
            Controls.Add(lb);
            tm.Tick += new EventHandler(end);
        }
        protected override bool ShowWithoutActivation { get { return true; } }

        public void popup(mailwork app, string dt)
        {
            lb.Text = "新着メール" + Environment.NewLine + app.adres + Environment.NewLine + dt;
            Location = app.windw;
            tm.Interval = app.poptime;
            tm.Start();
            Show();
        }
        void end(object sender, EventArgs e)
        {
            tm.Stop();
            Close();
        }
    }
}
