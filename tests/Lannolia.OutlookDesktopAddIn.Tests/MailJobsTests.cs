using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Autofac;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Lannolia.Stubs.OutlookHost;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// The mail-body jobs: insert (J27, J29, J31), the link check (J08), drafts (J06, J07) and sending (J09, J10),
    /// in mail windows of the Outlook stand-in with their Word documents, against the server replacement.
    /// </summary>
    [Collection("AddIn")]
    public class MailJobsTests
    {
        private const string UseTnefProperty = "http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B";
        private readonly AddInFixture _fixture;

        public MailJobsTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>J27, J29, J31: the selected items become a draft catalog and one link each at the cursor (the body's start), then the privacy text.</summary>
        [Fact]
        public async Task InsertPutsOneLinkPerItemInTheMailAndCreatesTheCatalog()
        {
            var mail = await OpenMailWindowAsync();
            mail.ViewModel.AllowDownloads = true;
            mail.Item.Body = "Hello Mira";
            await InsertAsync(mail, "1001", "1002");

            var showcase = mail.Wrapper.CurrentShowcase;
            var catalog = _fixture.Server.Store.FindCatalog(showcase.Id);
            Assert.True(catalog.IsDraft);
            Assert.True(catalog.AllowDownloads);
            Assert.Equal(new[] { "1001", "1002" }, catalog.Assets.Select(a => a.Id));
            Assert.Equal(showcase.ShowcaseAssetModels.Select(a => $"{showcase.ShareUrl}?id={a.AssetId}&linkId={a.LinkId}"), LannoliaLinks(mail, showcase.ShareUrl));
            Assert.Matches(@"^\s*Product shot\.png\s+Launch video\.mp4\s+Hello Mira\s+Acme tracks the links in this e-mail\.", _fixture.Host.DocumentOf(mail.Window.WordEditor).Body);
            Assert.Contains(_fixture.Resolve<ILannoliaDataRepository>().GetShowcaseOwners(),
                o => o.ShowcaseId == showcase.Id && o.OwnerId == _fixture.Server.Store.User.Id);
        }

        /// <summary>J08: the 3-second check finds a link the user deleted and takes its item out of the catalog.</summary>
        [Fact]
        public async Task ADeletedLinkLeavesTheCatalog()
        {
            var mail = await OpenMailWindowAsync();
            await InsertAsync(mail, "1001", "1002");

            mail.Item.HTMLBody = Regex.Replace(mail.Item.HTMLBody, "<a href=\"[^\"]*id=1001&[^\"]*\">.*?</a>", string.Empty);
            var catalog = _fixture.Server.Store.FindCatalog(mail.Wrapper.CurrentShowcase.Id);
            await WaitUntil(() => catalog.Assets.Count == 1, 15);

            Assert.Equal(new[] { "1002" }, catalog.Assets.Select(a => a.Id));
        }

        /// <summary>
        /// J09, J10: sending syncs the catalog with the body (a link deleted just before), rewrites the links to indexed
        /// share URLs, which answer, and only then leaves the catalog to be finalised with its recipients.
        /// </summary>
        [Fact]
        public async Task SendingFinalisesTheCatalogAndRewritesTheLinks()
        {
            var mail = await OpenMailWindowAsync();
            await InsertAsync(mail, "1001", "1002");
            var showcase = mail.Wrapper.CurrentShowcase;
            var store = _fixture.Server.Store;
            var catalog = store.FindCatalog(showcase.Id);

            mail.Item.To = "anna@example.com";
            lock (store.SyncRoot)
            {
                // While the server answers nothing, the sync of the body is not done, so nothing is pending yet.
                mail.Item.HTMLBody = Regex.Replace(mail.Item.HTMLBody, "<a href=\"[^\"]*id=1001&[^\"]*\">.*?</a>", string.Empty);
                mail.Item.Send();
                Assert.DoesNotContain(PendingFinalizations(), s => s.Id == showcase.Id);
            }

            Assert.True(mail.Item.Sent);
            Assert.Equal(new[] { showcase.ShareUrl + "/0" }, LannoliaLinks(mail, showcase.ShareUrl));
            Assert.Equal(false, ((MailItemStandIn)mail.Item).GetProperty(UseTnefProperty));
            await WaitUntil(() => !catalog.IsDraft && PendingFinalizations().All(s => s.Id != showcase.Id), 20);
            Assert.False(catalog.IsDraft);
            Assert.Equal(new[] { "1002" }, catalog.Assets.Select(a => a.Id));
            Assert.Equal(new[] { "anna@example.com" }, catalog.Recipients.Select(r => r.EmailAddress));
            Assert.DoesNotContain(PendingFinalizations(), s => s.Id == showcase.Id);
            using (var client = new HttpClient())
            {
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(showcase.ShareUrl + "/0")).StatusCode);
            }

            // A link whose tag carries further attributes after its address keeps them in the tag.
            var linked = new Infrastructure.Models.Showcases.ShowcaseModel { ShareUrl = showcase.ShareUrl };
            linked.ShowcaseAssetModels.Add(new Infrastructure.Models.Showcases.ShowcaseAssetModel { AssetId = "1002" });
            Assert.Equal($"<a href=\"{showcase.ShareUrl}/0\" target=\"_blank\">Launch video.mp4</a>", _fixture.Resolve<IMailBodyParserService>()
                .RemoveShareUrlParamsAndAddIndexes($"<a href=\"{showcase.ShareUrl}?id=1002&amp;linkId=7\" target=\"_blank\">Launch video.mp4</a>", linked));
        }

        /// <summary>J09: a showcase holding items but no catalog is not left to be finalised.</summary>
        [Fact]
        public async Task AShowcaseWithoutACatalogIsNotLeftPending()
        {
            var mail = await OpenMailWindowAsync();
            mail.Wrapper.CurrentShowcase.ShowcaseAssetModels.Add(new Infrastructure.Models.Showcases.ShowcaseAssetModel { AssetId = "1001" });
            mail.Item.To = "anna@example.com";
            mail.Item.Send();

            await WaitUntil(() => PendingFinalizations().Any(s => string.IsNullOrEmpty(s.Id)), 3);
            Assert.True(mail.Item.Sent);
            Assert.DoesNotContain(PendingFinalizations(), s => string.IsNullOrEmpty(s.Id));
        }

        /// <summary>J10: a finalisation that fails at send stays pending in LannoliaData.xml, also once its three attempts are spent, and the next start finishes it.</summary>
        [Fact]
        public async Task AFailedFinalisationIsRetried()
        {
            var mail = await OpenMailWindowAsync();
            await InsertAsync(mail, "1003");
            var showcase = mail.Wrapper.CurrentShowcase;
            var store = _fixture.Server.Store;
            var catalog = store.FindCatalog(showcase.Id);
            lock (store.SyncRoot)
            {
                store.Catalogs.Remove(catalog);
            }

            mail.Item.To = "anna@example.com";
            mail.Item.Send();
            await WaitUntil(() => PendingFinalizations().Any(s => s.Id == showcase.Id), 10);
            await Task.Delay(25000);
            Assert.True(catalog.IsDraft);
            Assert.Contains(PendingFinalizations(), s => s.Id == showcase.Id);

            lock (store.SyncRoot)
            {
                store.Catalogs.Add(catalog);
            }

            _fixture.Restart();
            await WaitUntil(() => !catalog.IsDraft && PendingFinalizations().All(s => s.Id != showcase.Id), 30);
            Assert.False(catalog.IsDraft);
            Assert.DoesNotContain(PendingFinalizations(), s => s.Id == showcase.Id);
        }

        /// <summary>
        /// J06, J07: closing a draft keeps its showcase and CRM choice in Drafts.json for the re-opened mail, where the
        /// catalog keeps its subject and title and a further insert leaves one privacy text, after the links.
        /// </summary>
        [Fact]
        public async Task ASavedDraftIsRestored()
        {
            var mail = await OpenMailWindowAsync();
            mail.Item.Subject = "Spring offer";
            await InsertAsync(mail, "1001");
            await InsertAsync(mail, "1002");
            var showcase = mail.Wrapper.CurrentShowcase;
            var crm = mail.ViewModel.CrmViewModel;
            crm.IsCrmChecked = true;
            crm.CrmPersonsViewModel.CrmObjects = new ObservableCollection<CrmCheckedModel>
            {
                new CrmCheckedModel { Entity = new CrmEntity { Id = "003A00000001", Name = "Jane Doe", Type = "contact" }, IsSelected = true }
            };

            mail.Window.CloseWindow(true);

            var draft = mail.Scope.BeginLifetimeScope().Resolve<IDraftsRepository>().GetDraftById(mail.Item.EntryID);
            Assert.Equal(showcase.Id, draft.Showcase.Id);
            Assert.Equal(showcase.ShowcaseAssetModels.Select(a => a.LinkId), draft.Showcase.ShowcaseAssetModels.Select(a => a.LinkId));
            Assert.True(draft.IsCrmChecked);
            Assert.Equal("003A00000001", draft.PersonObjects.Single().Entity.Id);

            // Re-opened, the window's wrapper (made by the add-in where ViewModelLocator.Resolve can run) restores the showcase.
            mail.Item.Display();
            var restored = _fixture.AddIn.InspectorWrappers.Values.Any(w => w.Inspector == _fixture.Host.ActiveWindow);
            var reopened = await OpenMailWindowAsync(_fixture.Host.ActiveWindow);
            if (restored)
            {
                Assert.Equal(showcase.Id, reopened.Wrapper.CurrentShowcase.Id);
                Assert.Equal(showcase.ShareUrl, reopened.Wrapper.CurrentShowcase.ShareUrl);
                var catalog = _fixture.Server.Store.FindCatalog(showcase.Id);
                Assert.Equal(new[] { "Spring offer", "Spring offer" }, new[] { catalog.Subject, catalog.Title });
            }

            // The body came back from the saved HTML with the cursor at its start.
            await InsertAsync(reopened, "1003");
            var document = _fixture.Host.DocumentOf(reopened.Window.WordEditor);
            Assert.Equal(new[] { "Price list 2024.pdf", "Product shot.png", "Launch video.mp4", "privacy policy" }, document.Hyperlinks.Cast<WordHyperlink>().Select(l => l.TextToDisplay));
            Assert.Matches(@"^\s*Price list 2024\.pdf\s+Product shot\.png\s+Launch video\.mp4\s+Acme tracks the links in this e-mail\. Read our privacy policy for details\.$", document.Body);
        }

        /// <summary>
        /// A new mail window with its wrapper and main view model: the ones the add-in made for it, or, where
        /// ViewModelLocator.Resolve cannot run (Mono has no WPF dispatcher), the same made from a window scope of the
        /// container the way InspectorWrapper.GetWrapperFor and the wrapper's start make them.
        /// </summary>
        private async Task<MailWindow> OpenMailWindowAsync(InspectorStandIn window = null)
        {
            await _fixture.SignInAsync();
            await _fixture.Resolve<ILannoliaApiLogicService>().GetUserModel();
            window = window ?? _fixture.Host.NewMailWindow();
            var wrapper = _fixture.AddIn.InspectorWrappers.Values.LastOrDefault(w => w.Inspector == window);
            ILifetimeScope scope;
            if (wrapper != null)
            {
                await wrapper.InitializeTask;
                scope = ViewModelLocator.Scopes[wrapper.Id];
            }
            else
            {
                var id = Guid.NewGuid();
                scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope(id);
                wrapper = scope.Resolve<IMailItemInspectorWrapperFactory>().Create(window, false, id);
                wrapper.MainViewModel = scope.Resolve<MainViewModel>();
                wrapper.MainViewModel.ScopeId = id.ToString();
                wrapper.MainViewModel.DeviceEventTrackingService.Initialize(null);
                _fixture.AddIn.InspectorWrappers[id] = wrapper;
            }

            return new MailWindow { Window = window, Item = (MailItem)window.CurrentItem, Wrapper = wrapper, ViewModel = wrapper.MainViewModel, Scope = scope };
        }

        /// <summary>The user ticks the items (J27) and presses Insert (J29).</summary>
        private async Task InsertAsync(MailWindow mail, params string[] assetIds)
        {
            var nodes = await _fixture.Resolve<ILannoliaApiLogicService>().CreateChannelNodesFromAssetIds(assetIds.ToList());
            var factory = mail.Scope.Resolve<IChannelNodeItemViewModelFactory>();
            foreach (var node in nodes)
            {
                try
                {
                    factory.Create(node).IsChecked = true;
                }
                catch (MissingMethodException) when (Type.GetType("Mono.Runtime") != null)
                {
                    // The selection is kept; only its change notice, sent through WPF's dispatcher, cannot run under Mono.
                }
            }

            // The insert ends by stamping the plugin's use, cleared here for a further insert (under Mono the selection
            // reset after it stops at WPF's dispatcher).
            mail.ViewModel.DeviceEventTrackingService.DeviceEventTrackModel.EndUtcTimeUsedPlugin = null;
            mail.ViewModel.InsertCommand.Execute(null);
            await WaitUntil(() => !mail.ViewModel.IsInserting || mail.ViewModel.DeviceEventTrackingService.DeviceEventTrackModel.EndUtcTimeUsedPlugin != null, 20);
            Assert.Null(mail.ViewModel.ErrorMessage);
        }

        private System.Collections.Generic.List<Infrastructure.Models.Showcases.ShowcaseModel> PendingFinalizations() =>
            _fixture.Resolve<ILannoliaDataRepository>().GetShowcaseModels();

        private static string[] LannoliaLinks(MailWindow mail, string shareUrl) =>
            Regex.Matches(mail.Item.HTMLBody, "href=\"([^\"]*)\"").Cast<Match>()
                .Select(m => WebUtility.HtmlDecode(m.Groups[1].Value))
                .Where(url => url.StartsWith(shareUrl)).ToArray();

        private static async Task WaitUntil(Func<bool> condition, int seconds)
        {
            for (var i = 0; i < seconds * 10 && !condition(); i++)
            {
                await Task.Delay(100);
            }
        }

        private sealed class MailWindow
        {
            public InspectorStandIn Window { get; set; }
            public MailItem Item { get; set; }
            public MailItemInspectorWrapper Wrapper { get; set; }
            public MainViewModel ViewModel { get; set; }
            public ILifetimeScope Scope { get; set; }
        }
    }
}
