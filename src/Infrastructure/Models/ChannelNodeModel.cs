/*
 * Bindable view model for one node of a channel tree, which may be a folder, smart folder, album,
 * asset or link, with asset links, preview data, selection state, tags and page ranges. It
 * inherits NodeId, Title and IsLastElement from NodeIdTitleModel, whose Set raises PropertyChanged
 * for every property written through it. Type is the one string behind the IsFolder,
 * IsSmartFolder, IsAlbum, IsUri and Is3D checks, and MaterialisedPath drives MaterialisedPathParts
 * and EncodedPath. Pages holds ShowcaseAssetModel entries for sharing single pages.
 */
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Showcases;
using System;
using System.Collections.Generic;
using System.Web;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models
{
    public class ChannelNodeModel : NodeIdTitleModel
    {
        #region Private fields

        private string _type;
        private string _assetId;
        private string _downloadlink;
        private string _channelId;
        private bool? _isChecked;
        private bool _isShareable;
        private string _parentChannelNodeId;
        private bool _nullSearchObject;
        private string _previewUrl;
        private string _assetViewHref;
        private string _extract;
        private bool _isHoveredFolder;
        private string _description;
        private string _originalName;

        #endregion

        /// <summary>
        /// Nodes start out shareable, and any later assignment to IsShareable overrides this
        /// default.
        /// </summary>
        public ChannelNodeModel()
        {
            this.IsShareable = true;
        }

        #region Properties

        public string Type
        {
            get => _type;
            set
            {
                Set(ref _type, value);
            }
        }
        public string Downloadlink
        {
            get => _downloadlink;
            set
            {                
                Set(ref _downloadlink, value);
            }
        }
        public string AssetViewHref
        {
            get => _assetViewHref;
            set
            {
                Set(ref _assetViewHref, value);
            }
        }
        public string PreviewUrl
        {
            get => _previewUrl;
            set
            {
                Set(ref _previewUrl, value);
            }
        }
        public bool NullSearchObject
        {
            get => _nullSearchObject;
            set
            {
                Set(ref _nullSearchObject, value);
            }
        }
        public bool? IsChecked
        {
            get => _isChecked;
            set
            {
                Set(ref _isChecked, value);
            }
        }
        public string AssetId
        {
            get => _assetId;
            set
            {
                Set(ref _assetId, value);
            }
        }
        public string OriginalName
        {
            get => _originalName;
            set
            {
                Set(ref _originalName, value);
            }
        }
        public string ChannelId
        {
            get => _channelId;
            set
            {
                Set(ref _channelId, value);
            }
        }
        public string ParentChannelNodeId
        {
            get => _parentChannelNodeId;
            set
            {
                Set(ref _parentChannelNodeId, value);
            }
        }
        /// <summary>
        /// Auto-properties like this one raise no change notification, so a bound view only shows
        /// the value it read first.
        /// </summary>
        public List<AnnotationModel> Annotations { get; set; }
        public ChannelNodeModelPreviewType PreviewType { get; set; }

        public string Extension { get; set; }
        public int ItemsCount { get; set; }
        public DateTime? UpdatedAt { get; set; }
        public DateTime? CreatedAt { get; set; }
        public bool IsLastSelected { get; set; }
        public bool IsShareable
        {
            get => _isShareable;
            set
            {
                Set(ref _isShareable, value);
            }
        }
        public bool IsArchived { get; set; }
        public int? Page { get; set; }
        public string Url { get; set; }
        public bool IsDefaultFolderIcon { get; set; }
        public string Slug { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public bool IsFolderOrSmartFolder => IsFolder || IsSmartFolder;
        /// <summary>
        /// Collection and Album must equal their enum string values exactly, while Type is
        /// lowercased before the Folder comparison, so Folder also matches differently cased input
        /// as long as the enum value is lowercase. A null Type makes every check false, and albums
        /// count as folders here as well as in IsAlbum.
        /// </summary>
        public bool IsFolder => Type == ChannelNodeType.Collection.GetEnumMemberStringValue() || Type == ChannelNodeType.Album.GetEnumMemberStringValue() || Type?.ToLower() == ChannelNodeType.Folder.GetEnumMemberStringValue();
        public bool IsSmartFolder => Type == ChannelNodeType.SmartCollection.GetEnumMemberStringValue();
        public bool IsUserCollection => Type == ChannelNodeType.UserCollection.GetEnumMemberStringValue();
        public bool IsAlbum => Type == ChannelNodeType.Album.GetEnumMemberStringValue();
        public bool IsUri => Type == ChannelNodeType.Uri.GetEnumMemberStringValue();
        public string MaterialisedPath { get; set; }
        /// <summary>
        /// Slashes are trimmed from both ends before splitting, so "/root/a/b/" gives
        /// ["root","a","b"]. A null path gives null, and an empty path gives a single empty part.
        /// </summary>
        public string[] MaterialisedPathParts => MaterialisedPath?.Trim('/').Split('/');

        /// <summary>
        /// Returns the last segment when there are at least two parts, and otherwise the
        /// URL-encoded "#", which is "%23". For example "/root/x1" gives "x1", while "/root" or a
        /// null path gives "%23". The null case works because the lifted comparison null &gt; 1 is
        /// false.
        /// </summary>
        public string EncodedPath
        {
            get
            {
                return MaterialisedPathParts?.Length > 1 ? MaterialisedPathParts[MaterialisedPathParts.Length - 1] : HttpUtility.UrlEncode("#");
            }
        }
        public string Extract
        {
            get => _extract;
            set
            {
                Set(ref _extract, value);
            }
        }
        public List<string> Tags { get; set; }
        public bool IsHoveredFolder
        {
            get => _isHoveredFolder;
            set
            {
                Set(ref _isHoveredFolder, value);
            }
        }
        /// <summary>
        /// Only the exact lowercase string 3d-model counts, because no case folding is done here,
        /// unlike in IsFolder.
        /// </summary>
        public bool Is3D => Type == "3d-model";

        /// <summary>
        /// True for any non-null Description, including an empty one, and unrelated to RangeStart
        /// and RangeEnd, unlike ShowcaseAssetModel.HasLockedPages.
        /// </summary>
        public bool HasLockedPages => Description != null;
        public string Description
        {
            get => _description;
            set
            {
                Set(ref _description, value); 
                // HasLockedPages is computed from Description, so its change has to be raised here
                // or bound views keep the old value.
                RaisePropertyChanged(() => HasLockedPages);
            }
        }

        public int RangeStart { get; set; }
        public int RangeEnd { get; set; }

        public List<ShowcaseAssetModel> Pages { get; set; }

        public bool IsNotShareableLockedPage { get; set; }

        #endregion
    }
}
