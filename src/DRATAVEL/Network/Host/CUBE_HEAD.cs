/*
 * Answers existence queries for stored content by stream key. A single key comes as the base32
 * query parameter d and gets a 200 or 404 status. A set of keys comes as a serialized body with
 * the custom content type, and the reply is a serialized set of the keys that were not found. Each
 * key is checked through CUBEFunctionDriver.Head within this request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORLERIA;
using Common;
using Serialization;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Serialization;

namespace DRATAVEL.Network.Host
{
    /// Network service host, HEAD method (CUBE-HEAD WEB)
    /// 
    internal class CUBE_HEAD
    : WebTask
    {
        private const string StreamKeySetContentType = ("x-application/cube4296");

        private readonly Lazy<Parameters> _p;

        private Parameters P { get { return (_p.Value); } }

        public CUBE_HEAD(WebCallContext cc): base(cc)
        {
            // Parsing waits until P is first read inside OnBegin, so parameter errors come up
            // while the request is handled, not at construction.
            _p = new Lazy<Parameters>(this.ValidateParameters);
        }

        private Parameters ValidateParameters()
        {
            Parameters p = new Parameters();
            //////// single key
            string d = Request.QueryString["d"];
            // Query parameter d takes priority; the body is read only when d is absent and the
            // content type matches exactly, and otherwise an ArgumentException is thrown.
            if (d != null)
            {
                this.Check(Base32Encoding.TryGetBytes(d, out byte[] streamkey), "E4292-20: digest decoding error.");
                // The key must decode to exactly 32 bytes, the length of a SHA-256 digest.
                this.Check((32 == streamkey.Length), "E4292-21: digest decoding error.");
                p.StreamKey = streamkey; 
            }
            //////// multi key request uses content ..... until HTTP/2 supports
            else if (StreamKeySetContentType == Request.ContentType)
            {
                using (var stream = Request.InputStream)
                {
                    p.KeySet = StreamKeySetSerializer.Deserialize(stream, int.MaxValue);
                }
            }//////// unacceptable/missing parameters
            else throw new ArgumentException("E4263-11: CUBE method HEAD parameter 'd' missing.");
            ////////
            return (p);
        }

        protected override bool OnBegin()
        {
            if (null != P.StreamKey)
            {
                ////////
                Response.StatusCode = (ExistsContent(P.StreamKey) ? 200 : 404);
            }
            else if (null != P.KeySet)
            {
                ////////
                var result = ProcessMultiKeyRequest(P.KeySet);
                Response.ContentType = (StreamKeySetContentType);
                using (var stream = Response.OutputStream)
                {
                    StreamKeySetSerializer.Serialize(result, stream);
                }
                // Logs the requested and missing counts; for example, 5 keys sent with 2 not found
                // gives 5 -> 2.
                this.Trace(ShowVerbose, "M4296-13: HEAD multi request " + P.KeySet.StreamKeys.Count + " -> " + result.StreamKeys.Count + " key(s) ...");
            }
            else { Response.StatusCode = 403; /* forbidden */ }
            ////////
            return (true);
        }

        // gets streamkeys from repository that do not exist
        private StreamKeySet ProcessMultiKeyRequest(StreamKeySet set)
        {
            // The result keeps request order and repeats duplicates, and an empty set yields an
            // empty list.
            StreamKeySet nonexist = new StreamKeySet();
            nonexist.StreamKeys = new List<byte[]>();
            foreach (var key in set.StreamKeys)
            {
                if (!ExistsContent(key)) nonexist.StreamKeys.Add(key);
            }
            return nonexist;
        }

        // true if content was found
        private bool ExistsContent(byte[] contentkey)
        {
            var p = new HeadParameters(); p.ContentKey = (contentkey);
            var r = CUBEFunctionDriver.Head(this, p); // must process it in this request
            return (r.Exists);
        }

        private class Parameters
        {
            public byte[] StreamKey;
            public StreamKeySet KeySet;
        }
    }
}
