/*
 * Groups annotation items under an optional page and a schema version string.
 * ShowcaseModel.GetShareAssetModels turns each instance into a ShareAnnotationModel.
 */
using System;
using System.Collections.Generic;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.Models.Collections
{
    [Serializable]
    public class AnnotationModel
    {

        public int? Page { get; set; }

        public string SchemaVersion { get; set; }

        public List<AnnotationItemModel> Data { get; set; }


        /// <summary>
        /// Created once and shared by every caller, with Page -1. Changes made through one
        /// reference are seen by all the others.
        /// </summary>
        public static AnnotationModel Default { get; } = new AnnotationModel { Page = -1 };
        
    }
}
