/*
 * Checks a parameter dictionary against the APPS_PARAMS table and, if it passes, sends it as a
 * query string by HTTP GET. SendData calls Validate, which first checks required keys and then
 * truncates and URL-escapes values inside the caller's own dictionary. GenerateLink then appends
 * each non-empty value to the url.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Http;
using System.Collections;
using System.Web;

namespace TelvoZo
{
    public class Mediascope
    {
        /// <summary>
        /// Holds the same dictionary instance as Data.APPS_PARAMS, not a copy, so changes made
        /// through either are seen by both.
        /// </summary>
        private Dictionary<string, TParams> appAttributes = new Dictionary<string, TParams>();
        public Mediascope()
        {
            appAttributes = Data.APPS_PARAMS;
        }

        /// <summary>
        /// Required keys are checked before any value is changed, so a rejected dictionary comes
        /// back unaltered.
        /// </summary>
        bool Validate(Dictionary<string, dynamic> parameters)
        {
            IEnumerable<TParams> query = appAttributes.Values.Where(attribute => attribute.Required);
            if (!ValidateRequiredParams(parameters, query)) return false;

            foreach (string key in appAttributes.Keys)
            {
                if (parameters.ContainsKey(key))
                {
                    TParams attr = appAttributes[key];

                    // Non-string values, such as an int TYPE, are checked as their text.
                    string val = parameters[key]?.ToString();

                    if (attr.MaxLength != null)
                    {
                        if (!ValidateTextParam(val, attr.MaxLength.Value))
                        {
                            // A value that is null, empty or longer than MaxLength goes through
                            // this cut, but null stays null and "" stays "", so only overlong
                            // values really change: a 60-character CID becomes its first 50.
                            parameters[key] = val = val?.Substring(0, Math.Min(val.Length, attr.MaxLength.Value));
                        }
                    }

                    if (attr.Encode)
                    {
                        // Escaping comes after truncation, so the value sent can exceed MaxLength:
                        // a 50-character OS containing spaces grows by two characters for each
                        // space.
                        parameters[key] = val != null ? Encode(val) : val;
                    }
                }
            }

            return true;
        }

        void RemoveEmptyParams(Dictionary<string, dynamic> parameters)
        {
            // The keys are copied first so that entries can be removed during the loop.
            foreach (string key in parameters.Keys.ToList())
            {
                dynamic val = parameters[key];
                if (val == "" || val == "undefined" || val == null)
                {
                    parameters.Remove(key);
                }
            }
        }

        bool ValidateAllParams(Dictionary<string, dynamic> parameters)
        {
            bool success = true;
            foreach (string key in parameters.Keys)
            {
                // Matching is case-sensitive, so a key such as "cid" is reported as unknown.
                if (!appAttributes.ContainsKey(key))
                {
                    Console.Error.WriteLine("Неизвестный параметр! Имя параметра: " + key);
                    success = false;
                }
            }

            return success;
        }

        bool ValidateRequiredParams(Dictionary<string, dynamic> parameters, IEnumerable<TParams> requiredAttributes)
        {
            // An int TYPE of 4 skips every required-field check; a missing TYPE fails the check.
            parameters.TryGetValue("TYPE", out dynamic type);
            if (type is int && type == 4)
                return true;

            // Each Name is upper-cased to form the caller's key, so "uidc" is looked up as "UIDC".
            int missingKeysCount = requiredAttributes.Where(attr => !parameters.ContainsKey(attr.Name.ToUpper())).Count();
            if (missingKeysCount > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        bool ValidateTextParam(string value, int maxLength)
        {
            if (value == null) return false;

            return value.Length > 0 && value.Length <= maxLength;
        }

        string Encode(dynamic paramValue)
        {
            return Uri.EscapeDataString(paramValue.ToString());
        }

        string Decode(dynamic paramValue)
        {
            return HttpUtility.UrlDecode(paramValue.ToString());
        }

        string GenerateLink(string url, Dictionary<string, dynamic> parameters)
        {
            StringBuilder link = new StringBuilder(url);
            if (parameters.Count > 0)
            {
                foreach (KeyValuePair<string, dynamic> param in parameters)
                {
                    string key = param.Key.ToLower();
                    string val = param.Value?.ToString();

                    // Every pair, the first included, gets a leading '&' and a lower-cased key:
                    // url "u?a=1" with CID "x" gives "u?a=1&cid=x".
                    if (!String.IsNullOrEmpty(val))
                        link.Append("&" + key + '=' + val);
                }
            }

            return link.ToString();
        }

        /// <summary>
        /// Being async void, it returns to the caller at the first await. A failed validation, a
        /// request error or a non-success status ends it with nothing reported.
        /// </summary>
        public async void SendData(string url, Dictionary<string, dynamic> parameters)
        {
            if (!Validate(parameters)) return;

            string metricaLink = GenerateLink(url, parameters);

            try
            {
                using var client = new HttpClient();
                using var httpResponseMessage = await client.GetAsync(metricaLink);
                httpResponseMessage.EnsureSuccessStatusCode();
            }
            catch (Exception)
            {
            }
        }
    }
}
