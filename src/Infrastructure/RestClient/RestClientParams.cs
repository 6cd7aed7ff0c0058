/*
 * Bundles the inputs of one REST request (address, body, JSON serializer settings, extra headers,
 * a cached ETag and an error-handling flag) into a mutable object, filled either through the full
 * constructor or through its settable properties.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace Lannolia.OutlookDesktopAddIn.Infrastructure.RestClient
{
    public class RestClientParams
    {
        /// <summary>
        /// Leaves every property at its default, null or false, so callers must assign whatever the
        /// request needs.
        /// </summary>
        public RestClientParams()
        {
        }

        /// <summary>
        /// Copies each argument as given, with no validation; null is accepted for any reference
        /// parameter.
        /// </summary>
        public RestClientParams(Uri requestUri, HttpContent content,
            JsonSerializerSettings serializerSettings,
            Dictionary<string, string>
                additionalHeaders, string eTagCachedValue, bool reThrowExceptionOnErrorCode)
        {
            this.RequestUri = requestUri;
            this.Content = content;
            this.SerializerSettings = serializerSettings;
            this.AdditionalHeaders = additionalHeaders;
            this.ETagCachedValue = eTagCachedValue;
            this.ReThrowExceptionOnErrorCode = reThrowExceptionOnErrorCode;
        }

        public Uri RequestUri { get; set; }

        public HttpContent Content { get; set; }

        public JsonSerializerSettings SerializerSettings { get; set; }

        /// <summary>
        /// Keeps a reference to the caller's dictionary, so later changes to that dictionary show
        /// through here.
        /// </summary>
        public Dictionary<string, string> AdditionalHeaders { get; set; }

        public string ETagCachedValue { get; set; }

        public bool ReThrowExceptionOnErrorCode { get; set; }
    }
}
