/*
 * Runs the download, account and catalogue client code against a local publishing server, which
 * ServerFixture starts once for the whole test class. The server records requests and form posts,
 * so tests can check what was sent. Each test's constructor recreates the local folders. It then
 * points the shared settings at the server, with the matching secret, Italian language and in-app
 * purchase off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorroVel;
using Xunit;

namespace TorroVel.Tests
{
    /// <summary>
    /// The publishing server stand-in on a free loopback port, with a catalogue of two packages
    /// and a PDF at its root and one package in the folder "riviste".
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public PublishingServer.Server Server;
        public string Url;

        public ServerFixture()
        {
            string catalogue = Path.Combine(TestHost.Base, "catalogue");
            Directory.CreateDirectory(Path.Combine(catalogue, "riviste"));
            // uno.mb holds index.xml at the zip root while tre.mb nests it under Tre/, so both
            // package layouts get listed.
            TestHost.MakeZip(Path.Combine(catalogue, "uno.mb"), ("index.xml", TestHost.PubIndex("I1", "Alfa", "2024-03-01").ToString()));
            TestHost.MakeZip(Path.Combine(catalogue, "tre.mb"), ("Tre/", ""), ("Tre/index.xml", TestHost.PubIndex("I3", "Gamma", "2024-05-01",
                new XAttribute("autore", "Bice"), new XAttribute("c1", "C"), new XAttribute("c2", "E"), new XAttribute("c3", "F")).ToString()));
            File.WriteAllText(Path.Combine(catalogue, "due.pdf"), "%PDF");
            // This file time is the PDF's catalogue date. It places the PDF between the packages
            // when the catalogue is sorted by date.
            File.SetLastWriteTime(Path.Combine(catalogue, "due.pdf"), new DateTime(2024, 4, 1));
            TestHost.MakeZip(Path.Combine(catalogue, "riviste", "quattro.mb"), ("index.xml", TestHost.PubIndex("I4", "Delta", "2024-02-01").ToString()));
            // Its single line becomes the one subscription's IapID.
            File.WriteAllLines(Path.Combine(catalogue, "subscriptions.txt"), new[] { "abbonamento.anno" });

            int port = TestHost.FreePort();
            Server = new PublishingServer.Server(catalogue, "client", "secret");
            Server.Start(port);
            Url = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _Fixture;

        /// <summary>
        /// xUnit builds a new instance for each test but only one fixture for the class. Server
        /// state such as accounts and recorded posts therefore carries over between tests, while
        /// local folders and settings are reset here.
        /// </summary>
        public ServerTests(ServerFixture fixture)
        {
            _Fixture = fixture;
            TestHost.NewFolders();
            var settings = TestHost.Settings;
            settings.DownloadUrl = fixture.Url;
            settings.ApiClientSecret = "secret";
            settings.DeviceLanguage = "it";
            settings.InAppPurchase = false;
            TestHost.Preferences.DownloadEnabled = true;
        }

        [Fact]
        public void SessionFetchesATokenOnA401AndReportsServerErrors()
        {
            // With no token the first call is refused. The client then posts to /oauth/token,
            // saves the token and tries again, so the call still succeeds.
            TestHost.Preferences.ApiToken = "";
            var reply = new RestService().Call("testNotify").Result;
            Assert.True((bool)reply["success"]);
            Assert.NotEqual("", TestHost.Preferences.ApiToken);
            Assert.Contains("POST /oauth/token", _Fixture.Server.Requests);

            TestHost.Preferences.ApiToken = "";
            DownloadManager.RegisterToken();
            Assert.NotEqual("", TestHost.Preferences.ApiToken);

            TestHost.Preferences.ApiToken = "";
            // A wrong secret yields no token, so the reply has success false and error
            // server_error.
            TestHost.Settings.ApiClientSecret = "wrong";
            reply = new RestService().Call("testNotify").Result;
            Assert.Equal((false, "server_error"), ((bool)reply["success"], (string)reply["error"]));

            // Nothing listens on loopback port 1, so the call reports server_not_reachable.
            TestHost.Settings.DownloadUrl = "http://127.0.0.1:1/";
            reply = new RestService().Call("testNotify").Result;
            Assert.Equal("server_not_reachable", (string)reply["error"]);
            // GetAPiUrl joins DownloadUrl, api/client/app1, the action, the language and the id,
            // in that order.
            Assert.Equal("http://127.0.0.1:1/api/client/app1/thumb/it/5", RestService.GetAPiUrl("thumb", "5", "it"));

            TestHost.Preferences.DownloadUsername = "u";
            TestHost.Preferences.DownloadPassword = "p";
            // Normally both a username and a password are needed to count as logged in. With
            // DownloadUtenti off and DownloadPassword on, no username is needed. The flags are put
            // back afterwards.
            Assert.True(DownloadManager.IsLogged());
            TestHost.Preferences.DownloadUsername = "";
            Assert.False(DownloadManager.IsLogged());
            TestHost.Settings.DownloadUtenti = false;
            TestHost.Settings.DownloadPassword = true;
            Assert.True(DownloadManager.IsLogged());
            TestHost.Settings.DownloadUtenti = true;
            TestHost.Settings.DownloadPassword = false;
        }

        [Fact]
        public void AccountsRegisterLogInResetAndDelete()
        {
            // The server keeps accounts for the fixture's lifetime, so after DeleteAccount the
            // same login fails.
            Assert.True(DownloadManager.RegisterUSer("ada@test", "pw").Result.Success);
            Assert.True(DownloadManager.Login("ada@test", "pw").Result.Success);
            Assert.False(DownloadManager.Login("ada@test", "bad").Result.Success);
            Assert.True(DownloadManager.ResetPassword("ada@test").Result.Success);
            Assert.False(DownloadManager.ResetPassword("nobody@test").Result.Success);
            Assert.True(DownloadManager.DeleteAccount("ada@test").Result.Success);
            Assert.False(DownloadManager.Login("ada@test", "pw").Result.Success);
        }

        [Fact]
        public void DeviceAndDownloadRegistrationsAreRecorded()
        {
            TestHost.Settings.DeviceUID = "dev-1";
            TestHost.Settings.DeviceOS = DocumentOS.Android;
            Assert.True(DownloadManager.RegisterDevice().Result.Success);
            Assert.True(DownloadManager.RegisterDownload("I1").Result.Success);
            Assert.True(DownloadManager.TestNotify().Result.Success);
            // Picks this test's posts by device id. They arrive in call order, registerDownload
            // sends the publication id, and Android goes out as deviceOS 2.
            var recorded = _Fixture.Server.Recorded.Where(r => r.Form["deviceMac"] == "dev-1").ToList();
            Assert.Equal(new[] { "registerDevice", "registerDownload", "testNotify" }, recorded.Select(r => r.Action));
            Assert.Equal("I1", recorded[1].Form["publication"]);
            Assert.Equal("2", recorded[0].Form["deviceOS"]);
        }

        [Fact]
        public void CatalogueListsDocumentsWithTheirLocalStateFoldersAndSubscriptions()
        {
            string docs = TestHost.Settings.DocPath;
            TestHost.WritePub(docs, "I1.mbp", TestHost.PubIndex("I1", "Alfa", "2024-01-01"));
            TestHost.WritePub(docs, "I3.mbp", TestHost.PubIndex("I3", "Gamma", "2024-05-01"));

            var response = DownloadManager.GetDownloads().Result;
            Assert.True(response.Success);
            var byId = response.GetDownloads().ToDictionary(d => d.ID);
            Assert.Equal(DownloadStato.Update, byId["I1"].Stato);
            Assert.Equal(DownloadStato.NoUpdate, byId["I3"].Stato);
            Assert.Equal(DownloadStato.Download, byId["due"].Stato);
            // The local I3 index has no c1 to c3 attributes, so this expiry comes from the
            // catalogue's tre.mb.
            Assert.Equal(new DateTime(2016, 5, 3), byId["I3"].DataScadenza);
            Assert.Equal(Path.Combine(docs, "I1.mbp"), byId["I1"].GetLocalPath());
            // GetLocalPath gives the publication's folder in DocPath, or null when it has not been
            // downloaded.
            Assert.Null(byId["due"].GetLocalPath());
            Assert.Equal("", byId["I1"].IapID);
            // Sort 1 orders by date, newest first: I3 in May, due in April, I1 in March. Sorts 2
            // and 3 put the Bice entry and I3 last.
            Assert.Equal(new[] { "I3", "due", "I1" }, response.GetDownloads(1).Select(d => d.ID));
            Assert.Equal("Bice", response.GetDownloads(2).Last().Autore);
            Assert.Equal("I3", response.GetDownloads(3).Last().ID);
            Assert.Equal("riviste", response.GetFolders().Single().Nome);
            Assert.Equal("abbonamento.anno", response.GetSubscriptions().Single().IapID);
            Assert.Equal("True", response.GetValue("success"));

            // A folder name lists only that folder's packages, and a list of ids keeps only those
            // ids. A search matches part of a title regardless of case.
            Assert.Equal("I4", DownloadManager.GetDownloads("riviste").Result.GetDownloads().Single().ID);
            Assert.Equal("I3", DownloadManager.GetDownloads("", new List<string> { "I3" }).Result.GetDownloads().Single().ID);
            Assert.Equal("Gamma", DownloadManager.SearchDownloads("gam").Result.GetDownloads().Single().Titolo);

            // With in-app purchase on, each entry's IapID is its ID, and it starts out
            // unpurchased.
            TestHost.Settings.InAppPurchase = true;
            var paid = DownloadManager.GetDownloads().Result.GetDownloads().First(d => d.ID == "I1");
            Assert.Equal(("I1", false), (paid.IapID, paid.IapAcquistato));

            // With downloads disabled the call reports success with no entries. The unchanged
            // request count shows that nothing was sent to the server.
            TestHost.Preferences.DownloadEnabled = false;
            int requests = _Fixture.Server.Requests.Count;
            var disabled = DownloadManager.GetDownloads().Result;
            Assert.True(disabled.Success);
            Assert.Empty(disabled.GetDownloads());
            Assert.Equal(requests, _Fixture.Server.Requests.Count);
        }

        [Fact]
        public void SinglePublicationIsGivenOnlyWhenNewer()
        {
            string local = TestHost.WritePub(TestHost.Settings.DocPath, "I1.mbp", TestHost.PubIndex("I1", "Alfa"));
            // The newest package, tre.mb from May, is offered only while the local index.xml is
            // older than it. Once both share that date, nothing is offered.
            File.SetLastWriteTime(Path.Combine(local, "index.xml"), new DateTime(2024, 4, 15));
            var single = DownloadManager.GetSingleDownload().Result.GetSingleDownload();
            Assert.Equal(("I3", "tre.mb"), (single.ID, single.RelativePath));

            File.SetLastWriteTime(Path.Combine(local, "index.xml"), new DateTime(2024, 5, 1));
            Assert.Null(DownloadManager.GetSingleDownload().Result.GetSingleDownload());
        }

        [Fact]
        public void PurchasesAreUnpaid()
        {
            // Both validations fail for this receipt.
            Assert.False(DownloadManager.ValidatePurchase("receipt").Result.Success);
            Assert.False(DownloadManager.ValidateAutorenew("receipt").Result.Success);
        }

        [Fact]
        public void PrivacyAndTermsLinksFollowTheDeviceLanguage()
        {
            // Both links use the device language set in the constructor.
            Assert.Equal(_Fixture.Url + "api/client/app1/privacy/it/privacy_link", DownloadManager.GetPrivacyLink());
            Assert.Equal(_Fixture.Url + "api/client/app1/privacy/it/terms_link", DownloadManager.GetTermsLink());
        }
    }
}
