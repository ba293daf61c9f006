/*
 * Signs open-API calls: upper-case hex MD5 of secret + key1 value1 key2 value2 ... + secret, keys in
 * ordinal order, over the UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Top.Api.Util
{
    public static class TopUtils
    {
        public static string SignTopRequest(IDictionary<string, string> parameters, string secret)
        {
            StringBuilder query = new StringBuilder(secret);
            foreach (KeyValuePair<string, string> p in parameters.OrderBy(p => p.Key, StringComparer.Ordinal))
                query.Append(p.Key).Append(p.Value);
            query.Append(secret);

            StringBuilder result = new StringBuilder();
            foreach (byte b in CloudTaobao.MD5.GetHash(Encoding.UTF8.GetBytes(query.ToString())))
                result.Append(b.ToString("X2"));
            return result.ToString();
        }
    }
}
