/*
 * Fetches a version string from a web address at startup and compares it with Application.version.
 * It raises OnVersionChecked with "connection_error", "updated" or "outdated".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using System;

public class VersionChecker : MonoBehaviour
{
    /// <summary>
    /// The empty default handler lets GetRequest raise the event without a null check.
    /// </summary>
    public static event Action<string> OnVersionChecked =  x => {};
    [SerializeField] string url = "https://updates.example/virtual_school/version.html";
    
    void Start()
    {
        StartCoroutine(GetRequest(url));
    }
    
    IEnumerator GetRequest(string uri)
    {
        using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
        {
            yield return webRequest.SendWebRequest();

            // Only network errors report "connection_error"; any other response body is compared
            // as a version.
            if (webRequest.isNetworkError)
            {
                Debug.Log("Error: " + webRequest.error);
                OnVersionChecked("connection_error");
            }
            else
            {
                // The comparison is exact, so a trailing newline or space in the response reports
                // "outdated".
                if(Application.version == webRequest.downloadHandler.text) 
                {
                    OnVersionChecked("updated");
                } 
                else 
                {
                    OnVersionChecked("outdated");
                }
            }
        }
    }
}
