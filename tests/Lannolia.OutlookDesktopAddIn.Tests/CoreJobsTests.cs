using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using Lannolia.OutlookDesktopAddIn.Converters;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.EventArguments;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// The jobs of the core services that run here: links built and read back, upload validation, drafts and
    /// selection tracking with the insert-button text, through the classes the container of the running add-in resolves;
    /// and the width converter beneath the views.
    /// </summary>
    [Collection("AddIn")]
    public class CoreJobsTests
    {
        private readonly AddInFixture _fixture;

        public CoreJobsTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        private string ShareUrl => _fixture.Server.Url.TrimEnd('/') + "/" + AddInFixture.Organization + "/share/c1";

        /// <summary>The links the insert builds are read back by the parser: ids, the collection flag, the locked pages and the send-time indexes.</summary>
        [Fact]
        public void LinksBuiltForAssetsAndCollectionsAreReadBack()
        {
            var mailInteraction = _fixture.Resolve<IMailInteractionService>();
            var parser = _fixture.Resolve<IMailBodyParserService>();
            var showcase = new ShowcaseModel { ShareUrl = ShareUrl };
            var locked = new ShowcaseAssetModel { AssetId = "1005", RangeStart = 2, RangeEnd = 4 };
            showcase.ShowcaseAssetModels = new List<ShowcaseAssetModel>
            {
                new ShowcaseAssetModel { AssetId = "1001" },
                locked,
                new ShowcaseAssetModel { AssetId = "1005", Page = 3, RangeStart = 2, RangeEnd = 4 },
                new ShowcaseAssetModel { AssetId = "1005", Page = 4, RangeStart = 2, RangeEnd = 4 },
                new ShowcaseAssetModel { AssetId = "1002", CollectionId = "702" },
                new ShowcaseAssetModel { AssetId = "1003", CollectionId = "702" }
            };

            var links = new List<string>
            {
                mailInteraction.GetLinkForAsset(showcase, showcase.ShowcaseAssetModels[0]),
                mailInteraction.GetLinkForAsset(showcase, locked),
                mailInteraction.GetLinkForCollection(showcase, new CollectionModel { Id = "702" })
            };
            var html = string.Concat(links.Select(l => $"<p><a href=\"{System.Net.WebUtility.HtmlEncode(l)}\">item</a></p>"));

            Assert.Equal("2", links[1].GetQueryParam("lockedPagesCount"));
            Assert.Equal("true", links[2].GetQueryParam("isCollection"));
            Assert.Equal(new[] { "1001", "1005" }, parser.GetListAssetsIdsFromActualLinks(links, ShareUrl));
            Assert.Equal(3, parser.GetNumberOfLannoliaLinksFromBody(html, ShareUrl));
            Assert.True(parser.IsCollectionPresentInBody(html, ShareUrl));
            Assert.False(parser.IsCollectionPresentInBody(html.Substring(0, html.LastIndexOf("<p>", StringComparison.Ordinal)), ShareUrl));

            // At send the links lose their parameters and take the index of their first asset: the locked range counts its pages.
            var sent = parser.RemoveShareUrlParamsAndAddIndexes(html, showcase);
            Assert.Equal(new[] { ShareUrl + "/0", ShareUrl + "/1", ShareUrl + "/4" },
                System.Text.RegularExpressions.Regex.Matches(sent, "href=\"([^\"]*)\"").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }

        /// <summary>
        /// The link check's reordering follows the body's links and drops the asset whose link is gone from it, and the
        /// catalog's message loses its links, also one at its very start.
        /// </summary>
        [Fact]
        public void ShowcaseReorderDropsTheGoneItemAndMessageLosesItsLinks()
        {
            var showcase = new ShowcaseModel { ShareUrl = ShareUrl, Message = ShareUrl + "?id=1001\" is the offer." };
            showcase.ShowcaseAssetModels = new[] { "a", "b", "c" }.Select(l => new ShowcaseAssetModel { AssetId = "100" + l, LinkId = l }).ToList();

            Assert.True(showcase.UpdateOrderOfAssetsInShowcase(new List<string> { ShareUrl + "?id=100c&linkId=c", ShareUrl + "?id=100a&linkId=a" }));
            Assert.Equal(new[] { "c", "a" }, showcase.ShowcaseAssetModels.Select(a => a.LinkId));
            Assert.Equal(" is the offer.", showcase.ToDictionary()["message"]);
        }

        /// <summary>The size rule: up to 75 MB may be uploaded, a byte more is refused by name while the good file passes.</summary>
        [Fact]
        public void UploadValidationRefusesAFileOverTheSizeLimit()
        {
            Directory.CreateDirectory(_fixture.DataFolder);
            var atLimit = Path.Combine(_fixture.DataFolder, "at-limit.pdf");
            var tooBig = Path.Combine(_fixture.DataFolder, "too-big.pdf");
            using (var stream = File.Create(atLimit))
            {
                stream.SetLength(75L * 1024 * 1024);
            }

            using (var stream = File.Create(tooBig))
            {
                stream.SetLength(75L * 1024 * 1024 + 1);
            }

            var result = _fixture.Resolve<IUploadValidationService>().ValidateFiles(new[] { atLimit, tooBig });

            Assert.Equal(new[] { true, false }, result.IsFileValidationOk);
            Assert.Contains("too-big.pdf", result.ErrorMessage);
            Assert.DoesNotContain("at-limit.pdf", result.ErrorMessage);
        }

        /// <summary>A window's draft is saved to Drafts.json, updated in place, read back by another window and removed; a draft without an id is not saved.</summary>
        [Fact]
        public void DraftsAreSavedUpdatedReadBackAndRemoved()
        {
            var scope = _fixture.Resolve<ILifetimeScope>();
            var drafts = scope.BeginLifetimeScope().Resolve<IDraftsRepository>();
            var draftId = "draft-" + Guid.NewGuid().ToString("N");
            drafts.CurrentDraft = new MailDraft { DraftId = draftId, Showcase = new ShowcaseModel { Id = "c1", ShareUrl = ShareUrl } };
            drafts.SaveDraft();
            drafts.CurrentDraft.AllowDownloads = true;
            drafts.SaveDraft();

            var read = scope.BeginLifetimeScope().Resolve<IDraftsRepository>().GetDraftById(draftId);
            Assert.Equal("c1", read.Showcase.Id);
            Assert.Equal(ShareUrl, read.Showcase.ShareUrl);
            Assert.True(read.AllowDownloads);
            Assert.NotEqual(0, read.UpdatedAt);

            drafts.RemoveDraft(draftId);
            var removed = drafts.GetDraftById(draftId);
            Assert.Null(removed.Showcase);
            Assert.Equal(draftId, removed.DraftId);

            var unnamed = scope.BeginLifetimeScope().Resolve<IDraftsRepository>();
            unnamed.CurrentDraft = new MailDraft { AllowDownloads = true };
            unnamed.SaveDraft();
            Assert.DoesNotContain("\"DraftId\": null", File.ReadAllText(DraftsFilePath()));
        }

        /// <summary>Ticking items in a window counts each once and names the insert button from the resources; deselecting and reset count down.</summary>
        [Fact]
        public async Task SelectionIsTrackedPerWindowAndNamesTheInsertButton()
        {
            await _fixture.SignInAsync();
            var nodes = await _fixture.Resolve<ILannoliaApiLogicService>().CreateChannelNodesFromAssetIds(new List<string> { "1001", "1002" });
            var window = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope();
            var otherWindow = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope();
            var selection = window.Resolve<ISelectionTrackingService>();
            var changes = new List<SelectionChangedEventArgs>();
            selection.SelectionChanged += (sender, e) => changes.Add(e);
            var factory = window.Resolve<IChannelNodeItemViewModelFactory>();
            var items = nodes.Select(factory.Create).ToList();

            items[0].IsChecked = true;
            items[1].IsChecked = true;
            selection.ItemSelected(items[1]);

            Assert.Equal(2, selection.SelectionCount);
            Assert.Equal(string.Format(Resources.InsertThisNumberOfItems, 2), selection.SelectionCount.GetInsertButtonName());
            Assert.Equal(new[] { 1, 2 }, changes.Select(c => c.SelectionCount));
            Assert.True(selection.IsSelected(items[0]));
            Assert.Equal(0, otherWindow.Resolve<ISelectionTrackingService>().SelectionCount);

            selection.ItemDeselected(new CollectionItemModel { Id = items[1].ChannelNode.NodeId ?? items[1].ChannelNode.AssetId });
            Assert.Equal(1, selection.SelectionCount);
            Assert.Equal(Resources.InsertItem, selection.SelectionCount.GetInsertButtonName());

            selection.Reset();
            Assert.Equal(0, selection.SelectionCount);
            Assert.True(changes.Last().IsPluginOpening);
        }

        /// <summary>The width converter subtracts the later values from the first and skips values not yet bound, the first one too.</summary>
        [Fact]
        public void DoubleMinusConverterSkipsUnsetValues()
        {
            var converter = new DoubleMinusConverter();

            Assert.Equal(70.0, converter.Convert(new[] { 100.0, DependencyProperty.UnsetValue, 30.0 }, typeof(double), null, CultureInfo.InvariantCulture));
            Assert.Equal(0.0, converter.Convert(new[] { DependencyProperty.UnsetValue, 30.0 }, typeof(double), null, CultureInfo.InvariantCulture));
        }

        private static string DraftsFilePath() =>
            string.IsNullOrEmpty(Settings.Default.LannoliaDraftsFolderPath)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Lannolia", "Drafts.json")
                : Path.Combine(Settings.Default.LannoliaDraftsFolderPath, "Drafts.json");
    }
}
