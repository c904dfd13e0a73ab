/*
 * Runs a mail checker that polls a feed on a timer and reports the result in its window and tray
 * icon. On load it closes unless both checks on app pass, then reads credentials, settings and
 * notification data into the shared mailwork instance. Each poll downloads the feed with the
 * stored credentials and takes the first entry's author email and modified time. It then hands the
 * time to app, shows it, and lets app.ShowForm4 decide on a Form4 popup. Any failure in a poll
 * becomes the error state, and the timer keeps running.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace WindowsFormsApplication1
{
    class Form2 : Form
    {
        /// <summary>
        /// Shared state: open fills it, and every check reads id, pw, filadrs and mailwatc from it.
        /// </summary>
        mailwork app = new mailwork();
        Timer tm = new Timer();
        NotifyIcon ntf = new NotifyIcon();
        Label lb = new Label();

        public Form2()
        {
            Text = "メールチェック";
            ClientSize = new Size(300, 50);
            ContextMenuStrip mn = new ContextMenuStrip();
            mn.Items.Add("Readme", null, new EventHandler(readme));
            mn.Items.Add("スタートアップに登録", null, new EventHandler(strtup));
            mn.Items.Add("スタートアップ解除", null, new EventHandler(nostrtup));
            mn.Items.Add("終了", null, new EventHandler(end));
            // One menu serves the form, the label and the tray icon, and the tests click items by
            // index 1 to 3.
            ContextMenuStrip = lb.ContextMenuStrip = ntf.ContextMenuStrip = mn;
            lb.Dock = DockStyle.Fill;
            Controls.Add(lb);
            tm.Tick += new EventHandler(check);
            Load += new EventHandler(open);
            FormClosed += new FormClosedEventHandler(closed);
        }
        /// <summary>
        /// Showing the checker does not take focus from the active window.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }
        public void ShowWithoutActive() { Show(); }

        void open(object sender, EventArgs e)
        {
            // The form closes here, before the timer is ever started.
            if (!app.flexist() || !app.saveexist()) { Close(); return; }
            app.idpwread();
            app.readsett();
            app.notyread();
            if (!File.Exists(Application.StartupPath + app.existdata))
            {
                // Seeds the data file with a lone comma line so it exists before the first check.
                File.WriteAllText(Application.StartupPath + app.existdata, "," + Environment.NewLine);
            }
            tm.Interval = app.mailwatc;
            tm.Start();
            // The first check runs at once instead of after one full interval.
            check(sender, e);
        }
        void check(object sender, EventArgs e)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                using (WebClient wc = new WebClient())
                {
                    wc.Credentials = new NetworkCredential(app.id, app.pw);
                    using (Stream st = wc.OpenRead(app.filadrs)) { doc.Load(st); }
                }
                XmlNodeList ens = doc.GetElementsByTagName("entry");
                // An empty feed returns before UpdateMailDate, so nothing is recorded.
                if (ens.Count == 0) { state(0, "新着メールはありません"); return; }
                // A missing author or email element throws here and ends in the error state.
                app.adres = ens[0]["author"]["email"].InnerText;
                string dt = ens[0]["modified"].InnerText;
                app.UpdateMailDate(dt);
                state(1, app.adres + Environment.NewLine + dt);
                if (app.ShowForm4) { new Form4().popup(app, dt); }
            }
            catch (Exception er) { state(2, "エラー: " + er.Message); }
        }
        /// <summary>
        /// i indexes app.icopas: 0 for no mail, 1 for mail, 2 for error. The icon is loaded anew on
        /// every call.
        /// </summary>
        void state(int i, string tx)
        {
            Icon = new Icon(app.icopas[i]);
            ntf.Icon = Icon;
            ntf.Visible = true;
            lb.Text = tx;
        }
        /// <summary>
        /// Stopping the timer keeps ticks from polling after close.
        /// </summary>
        void closed(object sender, FormClosedEventArgs e)
        {
            tm.Stop();
            ntf.Visible = false;
        }
        void readme(object sender, EventArgs e)
        {
            // Mono cannot open a .txt with Process.Start; the checker keeps running.
            try { app.readme(); }
            catch (Exception er) { lb.Text = "エラー: " + er.Message; }
        }
        void strtup(object sender, EventArgs e) { new strtadvnc().SetCurrentVersionRun(); }
        void nostrtup(object sender, EventArgs e) { new strtadvnc().notCurrentVersionRun(); }
        void end(object sender, EventArgs e) { Close(); }
    }
}
