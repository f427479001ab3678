/*
 * On start, fetches a published spreadsheet feed over HTTP and reads the whole response as text.
 */
using System.IO;
using System.Net;
using UnityEngine;

public class WebTest : MonoBehaviour
{
    private void Start()
    {
        load();
    }

    string load()
    {
        string url = "https://spreadsheets.google.com/feeds/worksheets/SPREADSHEET_ID/public/full";//spreadsheet, published.
        var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
        // GetResponse blocks the calling thread until the server replies and throws WebException
        // for error statuses; disposing the response closes its stream.
        using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
        {
            Stream stream = httpWebResponse.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string words = reader.ReadToEnd();
            return words;
        }
    }

    private void Update()
    {
     
    }
}
