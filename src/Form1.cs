/*
 * Lets a user enter mail account details and timing choices in a settings window, saves them in
 * text files beside the executable, and reads them back for the rest of the program. Form1 fills
 * its controls through mailwork, which parses the credentials file and the timing file. On save,
 * Form1 writes both files and closes, and Program then makes Form2 the main form so the message
 * loop carries on. mailwork keeps the check interval, ID and password in static fields, so every
 * instance sees whatever the last readsett or idpwread call loaded, while PopTimer reads the
 * timing file again on its own. strtadvnc adds or removes a per-user logon Run entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;

namespace WindowsFormsApplication1
{
    #region mailwork
    /// <summary>
    /// Each path is Application.StartupPath joined with a constant that starts with a backslash, so
    /// these constants must keep that leading separator.
    /// </summary>
    class mailwork
    {
        const string _mailfle = @"\mailfle.txt";
        List<string> _icopas = new List<string>();

        /// <summary>
        /// Refills the list with three icon paths in a fixed order: waiting, new mail, then error.
        /// Clearing it first keeps the list at three entries however often this is called.
        /// </summary>
        public void  notyread() 
        {
            _icopas.Clear();
            _icopas.Add(Application.StartupPath + NOT_MAIL);
            _icopas.Add(Application.StartupPath + NEW_MAIL);
            _icopas.Add(Application.StartupPath + EROR_MAIL);
        }
        public List<string>  icopas { get { return _icopas; } }

        string _adres;
        public string adres { get {return _adres; } set { _adres = value; } }

        const string MAILDATA = @"\mailedata.txt";
        const string TIME_FILE = @"\savetime.txt";
        const string NOT_MAIL = @"\mailwaite.ico";
        const string NEW_MAIL = @"\newmail.ico";
        const string EROR_MAIL = @"\errror.ico";
        const string SOUND_FLE = @"\maildayo01obvito.mp3";
        const string FORM_SHOW = @"\formclose\formclose\bin\Debug\formclose.exe";
        public string mailfle { get { return _mailfle; } }
        public string existdata { get { return MAILDATA; } }
        public string time_file { get { return TIME_FILE; } }
        /// <summary>
        /// Static, so it is shared by all mailwork instances; it stays zero until readsett finds a
        /// known unit.
        /// </summary>
        static int _mailwatc;
        int _poptime;
        Point _windw;

        public void idpwread() {
            try
            {
                // The file holds one line "id,password,third field", the password protected for
                // the current user; fewer than three fields throws and the error box is shown.
                StreamReader fil = new StreamReader(Application.StartupPath + _mailfle);
                string vl = fil.ReadLine();
                fil.Close();
                string[] str = vl.Split(',');
                _id = str[0];
                _pw = str[1];
                // A password saved in plain text by an earlier version is read as it is.
                try { _pw = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(str[1]), null, DataProtectionScope.CurrentUser)); }
                catch (FormatException) { } catch (CryptographicException) { }
                _filadrs = str[2];
            }
            catch (Exception fl) { MessageBox.Show("例外が発生しました。"+ Environment.NewLine+"アプリケーションの管理者にエラーの内容を連絡してください。"+fl.ToString()); }
        
        }

        /// <summary>
        /// Writes the same three-field line that idpwread splits, replacing the file. The password
        /// is encrypted with DPAPI for the current Windows user and then base64 encoded, so only
        /// that user can read it back.
        /// </summary>
        public void writidpw(string idst,string pwst,string filst) {
            try { StreamWriter iw = new StreamWriter(Application.StartupPath + _mailfle, false);
                iw.WriteLine(idst + "," + Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(pwst), null, DataProtectionScope.CurrentUser)) + "," + filst );
                iw.Close();
            }
            catch (Exception ifid) { MessageBox.Show("例外が発生しました。" + Environment.NewLine
                + "アプリケーションの管理者にエラーの内容を連絡してください。" + ifid.ToString()); }
        
        }

        public bool  flexist()
        {
            if (File.Exists(Application.StartupPath + _mailfle)) { return true; }
            else { return false; }
        }

        public bool  saveexist() 
        {
            if (File.Exists(Application.StartupPath + TIME_FILE)) { return true; }
            else { return false; }
        }

        /// <summary>
        /// Stores the three combo box texts as they are, units included, for example "5分,10秒,右上";
        /// readsett turns them into numbers.
        /// </summary>
        public void savefle(string dt, string pop, string pint) {
            try{StreamWriter w = new StreamWriter(Application.StartupPath + TIME_FILE, false);
            w.WriteLine(dt + "," + pop + "," + pint);
            w.Close();
            }
            catch (Exception sv) { MessageBox.Show("例外が発生しました。\r\nアプリケーションの管理者にエラーの内容を連絡してください。" + sv.ToString()); }
        }
        /// <summary>
        /// Loads the timing file, keeps the raw texts for Form1 to show again, and turns the
        /// interval and popup time into milliseconds.
        /// </summary>
        public void readsett() {
            try
            {
                StreamReader red = new StreamReader(Application.StartupPath + TIME_FILE);
                string nm = red.ReadLine();
                red.Close();
                string[] mem = nm.Split(',');
                string dt = mem[0];
                string pop = mem[1];
                string pnt = mem[2];
                _mailwatcst = mem[0];
                _poptimest = mem[1];
                // The unit suffix picks the factor: "5分" becomes 5*60*1000 = 300000 ms and "30秒"
                // becomes 30*1000 = 30000 ms. A value with neither suffix leaves the field as it
                // was.
                if (dt.Contains("分"))
                {
                    dt = dt.Replace("分", "");
                    _mailwatc = Convert.ToInt32(dt) * 60 * 1000;
                }
                else if (dt.Contains("秒"))
                {
                    dt = dt.Replace("秒", "");
                    _mailwatc = Convert.ToInt32(dt) * 1000;
                }
                if (pop.Contains("分"))
                {
                    pop = pop.Replace("分", "");
                    _poptime = Convert.ToInt32(pop) * 60 * 1000;
                }
                else if (pop.Contains("秒"))
                {
                    pop = pop.Replace("秒", "");
                    _poptime = Convert.ToInt32(pop) * 1000;
                }
                // A temporary Form4 supplies the width of its screen and its pointx and is
                // disposed straight away. Only "右上" sets a position, with Y at 0 and X at the
                // width minus pointx, for example 1920 - 300 = 1620. Any other choice leaves
                // _poplocat null and _windw at (0,0).
                Form4 fm = new Form4();
                int wt = Screen.GetBounds(fm).Width;
                if (pnt == "右上") { _poplocat = "右上"; _windw.Y = 0; _windw.X = wt - fm.pointx; }
                fm.Dispose();
            }
            catch (Exception wrd) { MessageBox.Show("例外が発生しました。\r\nアプリケーションの管理者にエラーの内容を連絡してください。" + wrd.ToString()); }
        
        }

        string _filadrs;
        public string filadrs { get { return _filadrs; } }
        static string _id;
       public string id { get { return _id; } }
        static string _pw;
        public string pw { get { return _pw; } }
        public int poptime { get { return _poptime; } }
        public int mailwatc { get { return _mailwatc; } }
        public Point windw { get { return _windw; } }
        string _mailwatcst; public string mailwatcst { get { return _mailwatcst; } }
        string _poptimest; public string poptimest { get { return _poptimest; } }
        string _poplocat; public string poplocat { get {return _poplocat; } }
        bool _showform4; public bool ShowForm4 { get { return _showform4; } }
        /// <summary>
        /// Compares dt with the second field of the data file's first line. Only when they differ
        /// does it rewrite the file as "address,dt" and raise ShowForm4. The flag is cleared first,
        /// so a read that fails, such as on a missing file, leaves it false.
        /// </summary>
        public void UpdateMailDate(string dt) {
            try
            {
                _showform4 = false;
                string olddt;
                StreamReader rd = new StreamReader(Application.StartupPath + MAILDATA);
                string rdl = rd.ReadLine(); rd.Close();
                string[] aal = rdl.Split(',');
                olddt = aal[1];
                if (olddt != dt)
                {
                    StreamWriter wt = new StreamWriter(Application.StartupPath + MAILDATA, false);
                    wt.WriteLine(_adres + "," + dt);
                    wt.Close();
                    _showform4 = true;
                }
            }
            catch (Exception mdt) { MessageBox.Show("例外が発生しました。\r\nアプリケーションの管理者にエラーの内容を連絡してください。" + mdt.ToString()); }

        }
        public void readme()
        {
            // Process.Start opens the text file with whatever program the shell associates with
            // it.
            Process.Start(Application.StartupPath + @"\Readme.txt");
        }
    }
    #endregion
    #region Form pop
    /// <summary>
    /// Reads the popup time straight from the timing file in seconds, not milliseconds. There is no
    /// try block, so a missing file or a short line throws out of the constructor.
    /// </summary>
    class PopTimer
    {
        int _sec;
        mailwork app = new mailwork();
        public PopTimer() {
            StreamReader prd = new StreamReader(Application.StartupPath+app.time_file);
            string pck = prd.ReadLine();
            prd.Close();
            string[] pk = pck.Split(',');
            // A popup time saved in minutes such as "1分" is turned into seconds.
            string pop = pk[1].Replace("秒", "");
            // "1分" has no 秒 to strip, contains 分, and gives 1*60 = 60. "30秒" becomes "30" and
            // gives 30.
            _sec = pop.Contains("分") ? Convert.ToInt32(pop.Replace("分", "")) * 60 : Convert.ToInt32(pop);
        }
        public int PopSeconds { get { return _sec; } }
    }              
    #endregion
    #region Highestadvancelt
    class timebool {
        bool _timbool;
        public void timbl(bool tb) { _timbool = tb; }
        public bool timbool { get { return _timbool; } }
    }
    #endregion
    #region ApplicationDevent
    /// <summary>
    /// Runs the message loop through an ApplicationContext so the main form can be replaced without
    /// the application exiting.
    /// </summary>
    static class Program
    {
        static ApplicationContext maincontext;

        [STAThread]
        static void Main()
        {
            maincontext = new ApplicationContext();

            Form1 f1 = new Form1();
            // The handler is attached before the loop starts, so any close of the settings window
            // leads on to Form2.
            f1.FormClosing += new FormClosingEventHandler(fs2);
            maincontext.MainForm = f1;
            Application.Run(maincontext);
        }
        /// <summary>
        /// Setting MainForm to Form2 while Form1 is closing makes the context follow Form2, so the
        /// loop keeps going instead of ending with Form1.
        /// </summary>
        static void fs2(object sender, EventArgs e)
        {
            Form2 f2 = new Form2();
              maincontext.MainForm = f2;
            f2.ShowWithoutActive();
        }
        static void fs3(object sender, EventArgs e)
        {
            Form3 f3 = new Form3();
            maincontext.MainForm = f3;
            f3.Show();
        }
        static void fs4(object sender, EventArgs e)
        {
            Form1 f4 = new Form1();
            maincontext.MainForm = f4;
            f4.Show();
        }
    }              
    #endregion
    #region Highestadvancestt
        class strtadvnc
        {
            /// <summary>
            /// Writes a value named after the product with the executable path as its data under
            /// the current user's Run key, which Windows starts at logon.
            /// </summary>
            public void SetCurrentVersionRun()
            {
                //自分自身の実行ファイルの場所を取得する
                string apl = Application.ExecutablePath;
                //実行ファイルの名前を取得する
                string app = Application.ProductName;
                
                //CurrentVersion\Runキーを開く
                Microsoft.Win32.RegistryKey key =
                    Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Run", true);
                //値を登録する
                key.SetValue(app, apl);
                //閉じる
                key.Close();
            }
        /// <summary>
        /// Passing false to DeleteValue means no exception is thrown when the value does not exist.
        /// </summary>
        public void notCurrentVersionRun()
        {
            //実行ファイルの名前を取得する
            string app = Application.ProductName;
            //CurrentVersion\Runキーを開く
            Microsoft.Win32.RegistryKey key =
                Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\Run", true);
            //値を削除する
            key.DeleteValue(app, false);
            key.Close();
        }
    }
    #endregion
    #region Form1
    class Form1 : Form
    {
        mailwork app = new mailwork();
        TextBox idbx = new TextBox();
        TextBox pwbx = new TextBox();
        TextBox adbx = new TextBox();
        ComboBox tmbx = new ComboBox();
        ComboBox ppbx = new ComboBox();
        ComboBox psbx = new ComboBox();

        /// <summary>
        /// Builds the settings controls, sets defaults, then overwrites them with any saved values.
        /// </summary>
        public Form1()
        {
            Text = "メール設定";
            ClientSize = new Size(300, 225);
            string[] lbs = { "ID", "パスワード", "アドレス", "確認間隔", "表示時間", "表示位置" };
            Control[] cts = { idbx, pwbx, adbx, tmbx, ppbx, psbx };
            // Each label and its control share a 30-pixel row. The label sits 3 pixels lower so
            // its text lines up with the box.
            for (int i = 0; i < cts.Length; i++)
            {
                Label lb = new Label();
                lb.Text = lbs[i];
                lb.SetBounds(10, 13 + i * 30, 80, 20);
                cts[i].SetBounds(100, 10 + i * 30, 190, 20);
                Controls.Add(lb);
                Controls.Add(cts[i]);
            }
            pwbx.PasswordChar = '*';
            tmbx.Items.AddRange(new object[] { "30秒", "1分", "5分", "10分" });
            ppbx.Items.AddRange(new object[] { "5秒", "10秒", "30秒", "1分" });
            psbx.Items.AddRange(new object[] { "右上", "左上" });
            // DropDownList allows only the listed entries, so the strings saved later are ones
            // readsett can parse.
            tmbx.DropDownStyle = ppbx.DropDownStyle = psbx.DropDownStyle = ComboBoxStyle.DropDownList;
            tmbx.SelectedItem = "5分"; ppbx.SelectedItem = "10秒"; psbx.SelectedItem = "右上";
            Button sv = new Button();
            sv.Text = "保存";
            sv.SetBounds(210, 190, 80, 25);
            sv.Click += new EventHandler(save);
            Controls.Add(sv);
            // Each file is loaded only if it exists, so a first run keeps empty boxes and the
            // defaults.
            if (app.flexist()) { app.idpwread(); idbx.Text = app.id; pwbx.Text = app.pw; adbx.Text = app.filadrs; }
            if (app.saveexist())
            {
                app.readsett();
                tmbx.SelectedItem = app.mailwatcst; ppbx.SelectedItem = app.poptimest;
                // readsett leaves poplocat null for any choice other than "右上", so null is shown
                // as "左上".
                psbx.SelectedItem = app.poplocat == null ? "左上" : app.poplocat;
            }
        }
        /// <summary>
        /// Writes both files and then calls Close, which raises FormClosing and so starts Program's
        /// switch to Form2.
        /// </summary>
        void save(object sender, EventArgs e)
        {
            app.writidpw(idbx.Text, pwbx.Text, adbx.Text);
            app.savefle((string)tmbx.SelectedItem, (string)ppbx.SelectedItem, (string)psbx.SelectedItem);
            Close();
        }
    }
    #endregion
}
