/*
 * Exercises the settings form, the popup corner, feed checking and the startup menu, using files
 * in the program folder. Parallel runs are off because every test shares those files. Each test
 * copies the icon files beside the program and deletes the settings, time and data files
 * afterwards. The check test runs a local HTTP listener that demands Basic credentials for user
 * and secret and serves a two-entry Atom feed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using WindowsFormsApplication1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Tests : IDisposable
{
    mailwork app = new mailwork();
    // The program's folder: the test host's own, while the build puts the icons beside this assembly.
    static string built = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// Copies each built icon into the program folder so the forms can load their icons by path.
    /// </summary>
    public Tests()
    {
        foreach (string ico in Directory.GetFiles(built, "*.ico")) { File.Copy(ico, path("/" + Path.GetFileName(ico)), true); }
    }

    string path(string fle) { return Application.StartupPath + fle; }

    /// <summary>
    /// Removes what the tests write, so each test starts without saved settings or recorded mail.
    /// </summary>
    public void Dispose()
    {
        File.Delete(path(app.mailfle));
        File.Delete(path(app.time_file));
        File.Delete(path(app.existdata));
        foreach (string ico in Directory.GetFiles(built, "*.ico")) { File.Delete(path("/" + Path.GetFileName(ico))); }
    }

    [Fact]
    public void Form1ShowsSavedSettingsBackAndSaves()
    {
        app.writidpw("user", "secret", "http://127.0.0.1:1/feed");
        app.savefle("5分", "30秒", "右上");
        Form1 f1 = new Form1();
        f1.Show();
        // The controls at odd indices are the fields: id, password, address, check interval, popup
        // time and corner.
        Assert.Equal(new[] { "user", "secret", "http://127.0.0.1:1/feed", "5分", "30秒", "右上" },
            new[] { 1, 3, 5, 7, 9, 11 }.Select(i => f1.Controls[i].Text));
        f1.Controls[1].Text = "other";
        f1.Controls.OfType<Button>().Single().PerformClick();
        // The saved file must not hold the password as plain text, yet reading it back still gives
        // secret.
        Assert.DoesNotContain("secret", File.ReadAllText(path(app.mailfle)));

        mailwork rd = new mailwork();
        rd.idpwread();
        rd.readsett();
        Assert.Equal(new[] { "other", "secret", "http://127.0.0.1:1/feed" }, new[] { rd.id, rd.pw, rd.filadrs });
        // 5分 becomes 300000 ms and 30秒 becomes 30000 ms. 右上 puts the popup at the screen width
        // minus the popup width, on the top row.
        Assert.Equal(300000, rd.mailwatc);
        Assert.Equal(30000, rd.poptime);
        Assert.Equal(new Point(Screen.GetBounds(new Form4()).Width - new Form4().pointx, 0), rd.windw);
    }

    [Fact]
    public void LeftTopKeepsTheCornerAndShowsBackAsLeftTop()
    {
        app.writidpw("user", "secret", "http://127.0.0.1:1/feed");
        app.savefle("30秒", "1分", "左上");
        mailwork rd = new mailwork();
        rd.readsett();
        // 左上 maps to the origin and 1分 to 60000 ms, or 60 seconds. The form shows the corner back
        // unchanged.
        Assert.Equal(Point.Empty, rd.windw);
        Assert.Equal(60000, rd.poptime);
        Assert.Equal(60, new PopTimer().PopSeconds);
        Assert.Equal("左上", new Form1().Controls[11].Text);
    }

    [Fact]
    public void CheckRecordsNewestMailAndPopsUpOnce()
    {
        HttpListener ls = new HttpListener();
        // A random port from 18000 to 18999 lowers the chance of clashing with another listener.
        int port = 18000 + new Random().Next(1000);
        ls.Prefixes.Add("http://127.0.0.1:" + port + "/");
        ls.Start();
        Thread th = new Thread(() => serve(ls));
        th.IsBackground = true;
        th.Start();
        try
        {
            app.writidpw("user", "secret", "http://127.0.0.1:" + port + "/feed");
            app.savefle("1分", "1秒", "右上");
            app.readsett();
            check();
            // The first, newer entry is recorded as its email and time joined by a comma.
            Assert.Equal("new@example.com,2026-12-13T10:00:00Z", File.ReadAllText(path(app.existdata)).Trim());
            Form4 f4 = Application.OpenForms.OfType<Form4>().Single();
            Assert.Equal(app.windw, f4.Location);
            DateTime end = DateTime.Now.AddSeconds(10);
            // Pumps messages for up to ten seconds so the popup's one-second timer can close it.
            while (!f4.IsDisposed && DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
            Assert.True(f4.IsDisposed);

            // The same newest entry a second time must not bring up a popup.
            check();
            Assert.Empty(Application.OpenForms.OfType<Form4>());

            // Wrong credentials get a 401, so the check fails before recording anything. The old
            // data stays and no popup shows.
            File.WriteAllText(path(app.existdata), "x@example.com,old");
            app.writidpw("user", "wrong", "http://127.0.0.1:" + port + "/feed");
            check();
            Assert.Equal("x@example.com,old", File.ReadAllText(path(app.existdata)));
            Assert.Empty(Application.OpenForms.OfType<Form4>());
        }
        finally { ls.Close(); }
    }

    /// <summary>
    /// Builds a checker and lets one message pump pass run Load and its first check. Closing it
    /// afterwards stops its timer.
    /// </summary>
    static void check()
    {
        Form2 f2 = new Form2();
        f2.ShowWithoutActive();
        Application.DoEvents();
        f2.Close();
    }

    static void serve(HttpListener ls)
    {
        // Any other header value gets a 401 with a challenge, which lets WebClient resend the
        // request with its credentials.
        string want = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("user:secret"));
        string feed = "<feed xmlns=\"http://purl.org/atom/ns#\" version=\"0.3\"><fullcount>2</fullcount>"
            + "<entry><title>b</title><modified>2026-12-13T10:00:00Z</modified><author><name>n</name><email>new@example.com</email></author></entry>"
            + "<entry><title>a</title><modified>2026-12-12T09:00:00Z</modified><author><name>o</name><email>old@example.com</email></author></entry></feed>";
        // Loops until the listener is closed, which ends GetContext with one of the caught
        // exceptions.
        try
        {
            while (true)
            {
                HttpListenerContext cx = ls.GetContext();
                if (cx.Request.Headers["Authorization"] != want)
                {
                    cx.Response.StatusCode = 401;
                    cx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"mail\"");
                    cx.Response.Close();
                    continue;
                }
                byte[] body = Encoding.UTF8.GetBytes(feed);
                cx.Response.OutputStream.Write(body, 0, body.Length);
                cx.Response.Close();
            }
        }
        catch (HttpListenerException) { }
        catch (ObjectDisposedException) { }
    }

    [Fact]
    public void MenuRegistersStartupUnregistersAndExits()
    {
        string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        // Makes sure the Run key exists before the menu writes to it.
        Registry.CurrentUser.CreateSubKey(run).Close();
        Form2 f2 = new Form2();
        f2.ContextMenuStrip.Items[1].PerformClick();
        Assert.Equal(Application.ExecutablePath, Registry.CurrentUser.OpenSubKey(run).GetValue("WindowsFormsApplication1"));
        f2.ContextMenuStrip.Items[2].PerformClick();
        Assert.Null(Registry.CurrentUser.OpenSubKey(run).GetValue("WindowsFormsApplication1"));
        // Item 3 closes and disposes the form. Readme.txt must also ship beside the build.
        f2.ContextMenuStrip.Items[3].PerformClick();
        Assert.True(f2.IsDisposed);
        Assert.True(File.Exists(Path.Combine(built, "Readme.txt")));
    }
}
