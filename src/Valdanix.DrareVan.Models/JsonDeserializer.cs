/*
 * Wraps Newtonsoft.Json to read an object or list of type T from a URL, a file path or a JSON
 * string. Only parse errors are handled, and only in the URL and string variants, where they
 * return default(T); file variants let every error propagate.
 */
using Valdanix.DrareVan.Models.Constants;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Valdanix.DrareVan.Models
{
    public class JsonDeserializer<T>
    {
        // deserialize content from url
        public static T DeserializeJsonFromUrl(string url)
        {
            using (WebClient client = new WebClient())
            {
                // Every request sends the current Revit and dock versions as custom headers.
                client.Headers.Add("RevitVersion", DockConstant.CurrentRevitVersion);
                client.Headers.Add("DockVersion", DockConstant.DockVersion);

                // Download and network errors are raised outside the try and reach the caller;
                // only a failure to parse the body returns default.
                byte[] response = client.DownloadData(url);
                // The body is decoded as UTF-8 whatever charset the server declares.
                string json = Encoding.UTF8.GetString(response);

                try
                {
                   return JsonConvert.DeserializeObject<T>(json);                   
                }
                catch (Exception)
                {
                    return default(T);
                }
            }
        }

        //deserialize json from .json file
        public static List<T> DeserializeJsonFromPathList(string path)
        {
            var json = File.ReadAllText(path);
            // Unlike DeserializeJson, a missing file or malformed JSON throws here rather than
            // returning default.
            return JsonConvert.DeserializeObject<List<T>>(json);
        }

        //deserialize json from .json file
        public static T DeserializeJsonFromPath(string path)
        {
            var json = File.ReadAllText(path);
            return JsonConvert.DeserializeObject<T>(json);
        }

        // deserialize content from json string
        public static T DeserializeJson(string json)
        {
            try
            {
                // Malformed JSON yields default(T), which is null for reference types, so callers
                // cannot tell bad input from a literal "null".
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch
            {
                return default(T);
            }
        }
    }
}
