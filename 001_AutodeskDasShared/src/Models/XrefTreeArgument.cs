/*
 * An unbound URL argument as given in a request. VerifyUrls checks that it and every nested
 * reference lie under one of the allowed base URIs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.Models
{
    public class XrefTreeArgument : XrefTreeArgumentBase<XrefTreeArgument>, IArgument
    {
        /// <summary>
        /// Used by ArgumentConverter, which populates it from JSON.
        /// </summary>
        public XrefTreeArgument() : base(null, null, Verb.Get, null, null, null, false, null) { }

        public XrefTreeArgument(Uri url,
            Header headers,
            Verb verb,
            string localName,
            IReadOnlyCollection<XrefTreeArgument> references = null,
            string pathInZip = null,
            bool optional = false,
            Multipart multiparts = null
        ) : base(url, headers, verb, localName, references, pathInZip, optional, multiparts) { }

        public void VerifyUrls(ISet<Uri> allowedUrlBaseSet)
        {
            // An empty set means no restriction, and nested references are then not checked
            // either.
            if (allowedUrlBaseSet.Count == 0)
                return;

            // References are checked first, so a disallowed nested URL throws even when this URL
            // is allowed.
            if (References != null)
            {
                foreach (var reference in References)
                    reference.VerifyUrls(allowedUrlBaseSet);
            }

            // Uri.IsBaseOf decides: a base ending in /files/ accepts any URL under that folder on
            // the same scheme and host.
            foreach (var baseUri in allowedUrlBaseSet)
            {
                // BaseUri is an allowed base
                if (baseUri.IsBaseOf(Url))
                    return;
            }

            throw new ArgumentException($"{Url} does not match any of the URIs in base set.", "Arguments");
        }

    }
}
