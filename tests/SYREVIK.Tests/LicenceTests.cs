/*
 * Drives the authCheck licence client and the Launcher and License forms against a LicenceServer.
 * xUnit builds a new instance for every test, so each test gets its own server, which Dispose
 * stops. The tests cover the refusal and failure states the forms show, and the guid and pid sent
 * with getinfo. They also cover the key sent to register.php, state reports reaching putstate.php
 * with a repeated report skipped, a guid that survives a reload, and that only LicenseReason.Right
 * counts as a regular licence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SYREVIK.Tests
{
    public class LicenceTests : IDisposable
    {
        readonly LicenceServer server = new LicenceServer();

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>
        /// Searches nested controls too, and Single throws unless exactly one control has the name,
        /// so a renamed or duplicated control fails the test.
        /// </summary>
        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        [Theory]
        [InlineData(ExpireType.DlDisable, "ライセンス未登録")]
        [InlineData(ExpireType.AppDisable, "ライセンスの使用期限が切れています。")]
        public void LauncherShowsTheRefusal(ExpireType expire, string status)
        {
            // Both expire values are expected to end in LicenseReason.Invalid; only the label text
            // differs.
            appInfo info = server.AppInfo(expire);
            authCheck auth = new authCheck(info);
            using (Launcher launcher = new Launcher(info, auth))
            {
                launcher.Show();
                // Three pump rounds let the shown form handle its pending events before its
                // controls are read.
                Helpers.Pump(3);
                Assert.Equal(Program.APPNAME, launcher.Text);
                Assert.Equal(LicenseReason.Invalid, auth.lastReason);
                Assert.Equal(status, Find<Label>(launcher, "lblExpire").Text);
                Assert.False(Find<Button>(launcher, "btnAppLauncher").Enabled);
                // The start's minor version 0 is below the served newest, 1: the update shows, disabled.
                Assert.True(Find<Button>(launcher, "btnVerUp").Visible);
                Assert.False(Find<Button>(launcher, "btnVerUp").Enabled);
                // The settings file sets download to dl.html, yet after the launcher has run the
                // test expects download.html under Host.
                Assert.Equal(server.Host + "download.html", info.download);
                Assert.Equal(LauncherResult.Close, launcher.launchAction);
                // The last getinfo request must carry this client's guid and the pid 7 written by
                // AppInfo.
                var asked = server.Received("getinfo.php").Last()["query"];
                Assert.Equal(auth.GetGuid(), (string)asked["guid"]);
                Assert.Equal("7", (string)asked["pid"]);
            }
        }

        [Fact]
        public void LauncherWithNoServerShowsTheFailure()
        {
            appInfo info = server.AppInfo();
            // Only hostAddr is changed after loading, so the licence host points where nothing is
            // expected to listen, while the other URLs still use the server.
            info.hostAddr = "http://127.0.0.1:9/";
            authCheck auth = new authCheck(info);
            Launcher launcher = null;
            // The constructor itself is expected to open the message boxes, so it runs inside
            // ClosingMessageBoxes; three boxes must appear and be closed.
            string[] shown = LicenceServer.ClosingMessageBoxes(() => launcher = new Launcher(info, auth));
            // The using statement disposes the launcher that the lambda assigned.
            using (launcher)
            {
                Assert.Equal(3, shown.Length);
                Assert.Equal(LicenseReason.ServerError, auth.lastReason);
                Assert.Equal("ライセンス認証に失敗しました。", Find<Label>(launcher, "lblExpire").Text);
                Assert.False(Find<Button>(launcher, "btnAppLauncher").Enabled);
            }
        }

        [Fact]
        public void LicenceDialogSendsTheKeyAndShowsTheRefusal()
        {
            // local.ini in the current directory holds the stored key; seeding OLD-KEY shows
            // whether a refused registration leaves it untouched.
            File.WriteAllText(Path.GetFullPath("local.ini"), "[localinfo]\r\nlicence=OLD-KEY\r\n");
            authCheck auth = new authCheck(server.AppInfo());
            using (License dialog = new License { auth = auth })
            {
                dialog.Show();
                Helpers.Pump(3);
                // The stored key is shown only while the server accepts it.
                Assert.Equal("", Find<TextBox>(dialog, "txtRegistered").Text);
                Assert.StartsWith(auth.info.kiyaku + "?t=", dialog.licelceUrl + "?t=");

                // A key of only whitespace must be turned away before any request: no message box
                // and no register.php call.
                Find<TextBox>(dialog, "txtRegister").Text = " ";
                Assert.Empty(LicenceServer.ClosingMessageBoxes(() => Find<Button>(dialog, "btnRegister").PerformClick()));
                Assert.Empty(server.Received("register.php"));

                Find<TextBox>(dialog, "txtRegister").Text = "NEW-KEY";
                string[] shown = LicenceServer.ClosingMessageBoxes(() => Find<Button>(dialog, "btnRegister").PerformClick());
                // The one box expected has the caption "ライセンス登録" and ends with the numeric value
                // of WebApiError in brackets.
                Assert.Equal(new[] { "ライセンス登録:ライセンスの登録に失敗しました。[" + (int)LicenseReason.WebApiError + "]" }, shown);
                Assert.Equal("NEW-KEY", (string)server.Received("register.php").Single()["query"]["licence"]);
                Assert.Contains("OLD-KEY", File.ReadAllText("local.ini"));
            }
        }

        [Fact]
        public void StateReportsReachTheServerAndRepeatsAreSkipped()
        {
            authCheck auth = new authCheck(server.AppInfo());
            // loadGuid runs first so every state request carries the guid that GetGuid returns,
            // checked below.
            auth.loadGuid();
            var list = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("scene", "top menu") };
            var posted = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("scene", "battle") };

            // An anonymous object is expected to arrive as compact JSON in putdata.
            Assert.Equal("", auth.UpdateState(new { hp = 12, name = "a b" }));
            Assert.Equal("", auth.UpdateState(list));
            // Each second identical report is expected to send nothing: of five calls, the server
            // sees only GET, GET, POST.
            Assert.Equal("", auth.UpdateState(list));
            Assert.Equal("", auth.UpdateStatePost(posted));
            Assert.Equal("", auth.UpdateStatePost(posted));

            var states = server.Received("putstate.php");
            Assert.Equal(new[] { "GET", "GET", "POST" }, states.Select(s => (string)s["method"]));
            Assert.Equal("{\"hp\":12,\"name\":\"a b\"}", states[0]["query"]["putdata"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal("top menu", (string)states[1]["query"]["putdata"]["scene"]);
            Assert.Equal("battle", (string)states[2]["query"]["putdata"]["scene"]);
            Assert.All(states, s => Assert.Equal(auth.GetGuid(), (string)s["query"]["guid"]));
        }

        [Fact]
        public void GuidStaysAcrossLoads()
        {
            appInfo info = server.AppInfo();
            Guid first = new authCheck(info).loadGuid();
            // A second authCheck on the same settings must load the same guid, so the guid is kept
            // between instances.
            Assert.Equal(first, new authCheck(info).loadGuid());
        }

        [Fact]
        public void OnlyRightIsARegularLicence()
        {
            authCheck auth = new authCheck(server.AppInfo());
            // Every LicenseReason value is tried in turn, and IsRegularLicense must be true for
            // Right alone.
            foreach (LicenseReason reason in Enum.GetValues(typeof(LicenseReason)))
            {
                auth.lastReason = reason;
                Assert.Equal(reason == LicenseReason.Right, auth.IsRegularLicense());
            }
        }

        [Fact]
        public void GetInfoWithNothingListeningIsAServerError()
        {
            appInfo info = server.AppInfo();
            info.hostAddr = "http://127.0.0.1:9/";
            authCheck auth = new authCheck(info);
            auth.loadGuid();
            // With nothing answering, GetInfo must return false and record ServerError.
            Assert.False(auth.GetInfo());
            Assert.Equal(LicenseReason.ServerError, auth.lastReason);
        }
    }
}
