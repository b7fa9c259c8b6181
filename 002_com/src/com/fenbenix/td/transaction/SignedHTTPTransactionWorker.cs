/*
 * Extends the HTTP worker by appending an MD5 hash parameter that signs the request together with
 * the KEY constant and the action's session key. For string requests the three strings are joined
 * before hashing. Other request kinds get no hash, and the base URL is returned unchanged.
 */
using com.fenbenix.td.utils.xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace com.fenbenix.td.transaction
{
    public class SignedHTTPTransactionWorker : HTTPTransactionWorker
    {
        const string KEY = "YOUR_SIGNING_KEY";

        public SignedHTTPTransactionWorker(string name, string address, FormatTypes format)
            : base(name, address, format)
        {
        }
        
        protected override string GetQueryString(Transaction transaction, object request)
        {
            var qs = base.GetQueryString(transaction, request);

            string hash;
            if (request is string)
            {
                hash = SerializeUtility.GetMd5Hash((request as string) + KEY + transaction.Action.SessionKey);
            }
            else if (request is byte[])
            {
                // The UTF-8 bytes of KEY and the session key are appended to the body bytes. When
                // ZipRequest is on, Start has already compressed the request, so the hash covers
                // the compressed bytes.
                var list = new List<byte>(request as byte[]);
                list.AddRange(Encoding.UTF8.GetBytes(KEY));
                list.AddRange(Encoding.UTF8.GetBytes(transaction.Action.SessionKey));
                hash = SerializeUtility.GetMd5Hash(list.ToArray());
            }
            else
            {
                hash = null;
            }

            // The hash is null only for request kinds that OnStart rejects before anything is
            // sent.
            if (hash != null)
                qs += "&hash=" + hash;

            return qs;
        }
    }
}
