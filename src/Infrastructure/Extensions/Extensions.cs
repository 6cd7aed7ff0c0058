using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Attributes;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Helpers;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Search;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.ViewModel;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions
{
    public static class Extensions
    {
        private const string BreadcrumbSeparator = " / ";

        #region Tasks and time

        /// <summary>
        /// A task that completes when the token is cancelled (never, for a token that cannot be).
        /// </summary>
        public static Task AsTask(this CancellationToken token)
        {
            var completionSource = new TaskCompletionSource<bool>();
            token.Register(() => completionSource.TrySetResult(true));
            return completionSource.Task;
        }

        /// <summary>
        /// Seconds since 1970-01-01 UTC; local and unspecified times are taken as local time.
        /// </summary>
        public static long ConvertToUnixTimestamp(this DateTime dateTime)
        {
            return new DateTimeOffset(dateTime).ToUnixTimeSeconds();
        }

        public static bool IsRefreshRequired(this DateTime lastRefreshTime, int intervalMilliseconds)
        {
            return (DateTime.Now - lastRefreshTime).TotalMilliseconds >= intervalMilliseconds;
        }

        /// <summary>
        /// Runs body for every item, at most maxDegreeOfParallelism at a time, on the caller's
        /// context; the returned task fails with the first failure.
        /// </summary>
        public static async Task ForEachAsyncConcurrent<T>(this IEnumerable<T> source, Func<T, Task> body, int maxDegreeOfParallelism)
        {
            using (var throttler = new SemaphoreSlim(maxDegreeOfParallelism))
            {
                await Task.WhenAll(source.Select(async item =>
                {
                    await throttler.WaitAsync();
                    try
                    {
                        await body(item);
                    }
                    finally
                    {
                        throttler.Release();
                    }
                }));
            }
        }

        #endregion

        #region Collections

        /// <summary>
        /// Inserts the items in their order, the first one at index.
        /// </summary>
        public static void InsertRange<T>(this ObservableCollection<T> collection, int index, IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
            {
                collection.Insert(index++, item);
            }
        }

        /// <summary>
        /// Removes every element after item; item itself stays. Nothing happens if item is absent.
        /// </summary>
        public static void RemoveAllAfterItem<T>(this ObservableCollection<T> collection, T item)
        {
            var index = collection.IndexOf(item);
            if (index < 0)
            {
                return;
            }

            for (var i = collection.Count - 1; i > index; i--)
            {
                collection.RemoveAt(i);
            }
        }

        /// <summary>
        /// Same strings in the same order; two null lists are equal.
        /// </summary>
        public static bool ListsAreEqual(this List<string> list, List<string> other)
        {
            if (list == null || other == null)
            {
                return list == other;
            }

            return list.SequenceEqual(other);
        }

        /// <summary>
        /// The breadcrumb nodes that fit in the tab: the last (current) node always, then earlier
        /// nodes from the end for as long as the joined titles fit; AreThreeDotsVisible shows that
        /// some were left out.
        /// </summary>
        public static ObservableCollection<NodeIdTitleModel> GetVisiblePathNodes(this ObservableCollection<NodeIdTitleModel> pathNodes, double availableWidth)
        {
            var visibleNodes = new ObservableCollection<NodeIdTitleModel>();
            if (pathNodes == null || pathNodes.Count == 0)
            {
                return visibleNodes;
            }

            var lastNode = pathNodes[pathNodes.Count - 1];
            visibleNodes.Add(lastNode);
            var breadcrumbs = lastNode.Title ?? string.Empty;

            for (var i = pathNodes.Count - 2; i >= 0 && availableWidth > 0; i--)
            {
                var candidate = pathNodes[i].Title + BreadcrumbSeparator + breadcrumbs;
                if (!candidate.FitsInsideBreadcrumbs(availableWidth))
                {
                    break;
                }

                visibleNodes.Insert(0, pathNodes[i]);
                breadcrumbs = candidate;
            }

            return visibleNodes;
        }

        #endregion

        #region Search filters

        /// <summary>
        /// The search object types of the chosen file types joined with commas (asset-types query
        /// parameter).
        /// </summary>
        public static string GetFilterEnumListValuesIntoString(this List<CheckedItem> items)
        {
            return items == null ? string.Empty : string.Join(",", items.SelectMany(i => GetObjectTypes(i.FilterType)).Distinct());
        }

        /// <summary>
        /// One filter option per search object type of the chosen file types; none when no type is
        /// chosen, which leaves the search unrestricted.
        /// </summary>
        public static List<FilterOption> GetFilterOptionsList(this Filter filter)
        {
            return (filter?.SelectedTypes ?? new List<CheckedItem>())
                .SelectMany(i => GetObjectTypes(i.FilterType))
                .Distinct()
                .Select(objectType => new FilterOption { ObjectType = objectType })
                .ToList();
        }

        /// <summary>
        /// The object type the search knows the file type by; experiences and folders are both
        /// folder ("node") and web-app objects.
        /// </summary>
        private static IEnumerable<string> GetObjectTypes(FilterTypeEnum filterType)
        {
            yield return filterType.GetDescription();

            if (filterType == FilterTypeEnum.ExperiencesFolders)
            {
                yield return AssetType.WebApp.GetEnumMemberStringValue();
            }
        }

        #endregion

        #region Texts

        public static string GetInsertButtonName(this int selectionCount)
        {
            return selectionCount > 1 ? string.Format(Resources.InsertThisNumberOfItems, selectionCount) : Resources.InsertItem;
        }

        /// <summary>
        /// Tab name for an index of TabsControlViewModel.GetTabsList().
        /// </summary>
        public static string ConvertToTabName(this int tabIndex)
        {
            switch (tabIndex)
            {
                case (int)LannoliaTab.Recent:
                    return Resources.Recent;
                case (int)LannoliaTab.Channels:
                    return Resources.Channel;
                case (int)LannoliaTab.Collections:
                    return Resources.Collections;
                case (int)LannoliaTab.Uploads:
                    return Resources.MyFiles;
                case (int)LannoliaTab.Search:
                    return Resources.Search;
                default:
                    return tabIndex.ToString();
            }
        }

        /// <summary>
        /// Compares versions with missing parts counted as 0, so 5.3.1 is not higher than 5.3.1.0.
        /// </summary>
        public static bool IsHigherThan(this Version version, Version other)
        {
            if (version == null || other == null)
            {
                return version != null;
            }

            return WithAllParts(version) > WithAllParts(other);
        }

        private static Version WithAllParts(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        /// <summary>
        /// The entity tag as it is sent back in If-None-Match (quotes and weak prefix kept); null
        /// when the response has none.
        /// </summary>
        public static string GetEntityTagValue(this HttpResponseMessage response)
        {
            return response?.Headers.ETag?.ToString();
        }

        /// <summary>
        /// Form body (application/x-www-form-urlencoded) of the pairs.
        /// </summary>
        public static string UrlEncode(this Dictionary<string, string> dictionary)
        {
            return string.Join("&", dictionary.Select(p => HttpUtility.UrlEncode(p.Key) + "=" + HttpUtility.UrlEncode(p.Value)));
        }

        /// <summary>
        /// The member's [EnumMember] value, or its name; null for a null (nullable) value.
        /// </summary>
        public static string GetEnumMemberStringValue(this Enum value)
        {
            return value == null ? null : GetEnumAttribute<EnumMemberAttribute>(value)?.Value ?? value.ToString();
        }

        /// <summary>
        /// The member's [EnumDescription] text, or its name.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return value == null ? null : GetEnumAttribute<EnumDescriptionAttribute>(value)?.Description ?? value.ToString();
        }

        private static TAttribute GetEnumAttribute<TAttribute>(Enum value) where TAttribute : Attribute
        {
            return value.GetType().GetField(value.ToString())?.GetCustomAttribute<TAttribute>();
        }

        #endregion

        #region Views and view models

        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject == null)
            {
                yield break;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);
                if (child is T typedChild)
                {
                    yield return typedChild;
                }

                foreach (var descendant in child.FindVisualChildren<T>())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Brings the first item into view. Callers suppress RequestBringIntoView on the list items
        /// and lift that suppression around this call.
        /// </summary>
        public static void ScrollToTop(this ListBox listBox)
        {
            if (listBox.Items.Count > 0)
            {
                listBox.ScrollIntoView(listBox.Items[0]);
            }
        }

        /// <summary>
        /// A click flips the node's selection; ChannelNodeItemViewModel refuses to select what
        /// cannot be shared.
        /// </summary>
        public static void ToggleSelectedState(this ChannelNodeItemViewModel channelNodeItemViewModel)
        {
            channelNodeItemViewModel.IsChecked = !channelNodeItemViewModel.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Whether the node has a preview image to load: folders, links, albums and collections
        /// when they have their own icon, other nodes when their file type has previews.
        /// </summary>
        public static bool HasPreview(this ChannelNodeItemViewModel channelNodeItemViewModel)
        {
            var node = channelNodeItemViewModel?.ChannelNode;
            if (node == null || node.PreviewUrl.IsNullOrEmpty())
            {
                return false;
            }

            if (node.IsFolderOrSmartFolder || node.IsUri || node.IsAlbum || node.IsUserCollection)
            {
                return !node.IsDefaultFolderIcon;
            }

            return node.Title.FileHasPreview();
        }

        /// <summary>
        /// A showcase entry stands for a collection when it carries a collection id.
        /// </summary>
        public static bool IsCollection(this ShowcaseAssetModel showcaseAssetModel)
        {
            return !string.IsNullOrEmpty(showcaseAssetModel.CollectionId);
        }

        #endregion
    }
}
