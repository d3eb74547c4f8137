/*
 * Performs a blocking HTTP GET that bypasses the cache and returns the UTF-8 body as a string. Web
 * failures come back as text of the form "error=..." instead of being thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using UnityEngine;
public class MyHttpRequest {
  public String doRequest(String address) {
    HttpWebRequest request = WebRequest.Create(address) as HttpWebRequest;
    request.Method = "GET";
    request.Credentials = CredentialCache.DefaultCredentials;
    // (int)15f * 1000 gives 15000 milliseconds.
    request.Timeout = (int)15f * 1000;
    request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);

    string result = string.Empty;
    try {
      using (WebResponse response = request.GetResponse())
      using (StreamReader streamIn = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
        result = streamIn.ReadToEnd();
      }
    } catch (WebException e) {
      // A protocol error returns the status code's enum name, e.g. a 404 gives "error=NotFound".
      if (e.Status == WebExceptionStatus.ProtocolError) {
        result = "error=" + ((HttpWebResponse)e.Response).StatusCode;
      } else if (e.Status == WebExceptionStatus.Timeout) {
        result = "error=TimeOut";
      } else {
        result = "error=" + e.Status;
      }
    }
    return result;
  }
}
