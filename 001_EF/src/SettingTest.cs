/*
 * Debug component whose IMGUI buttons try loading a material from Resources through GOLoader and
 * sending an HTTP GET and POST through HttpUtil, logging each result.
 */
using EF.Event;
using EF.Loader;
using EF.Setting;
using EF.Utils;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = System.Object;


public class SettingTest : MonoBehaviourExtension
{
    public GameObject go;
    public GameObject text;

    void Awake()
    {
    }

    void Start()
    {

    }

    void Update()
    {
        
    }

    /// <summary>
    /// GUI.Button returns true only for the event in which the button is clicked, so each action
    /// runs once per click.
    /// </summary>
    void OnGUI()
    {

        if (GUI.Button(new Rect(0, 0, 100, 45), "Encode"))
        {
            
        }

        if (GUI.Button(new Rect(0, 100, 100, 45), "Decode"))
        {
            LInfo("Decode");
        }

        if (GUI.Button(new Rect(100, 0, 100, 45), "Load"))
        {
            Error("Load");

            string url = "Internal/Fonts/TMP/Materials/FanZhengZongYiGaiSDF_Outline_000000_2px";
            // The callback logs whether the object is null and whether it casts to Material; as
            // gives null for any other type.
            EF.Templete.Singleton<GOLoader>.Instance.LoadFromResources(url, delegate (UnityEngine.Object matObj)
            {

                Error((matObj == null).ToString());
                Material mat = matObj as Material ;
                Error((mat == null) .ToString());
            }, null);
        }

        if (GUI.Button(new Rect(200, 0, 100, 45), "Test"))
        {
            Error("Test");
            // The GET callback logs the status code and body; the POST sends a fixed five-byte
            // body and logs the code and text it receives.
            EF.Templete.Singleton<HttpUtil>.Instance.HttpGetRequest( "www.baidu.com", delegate (UnityWebRequest req)
            {
                LInfo(" Get " + req.responseCode +" "+ req.downloadHandler.text);
            });

            EF.Templete.Singleton<HttpUtil>.Instance.HttpPostRequest("www.baidu.com", new byte[]{0, 1, 0, 0x0c, 2}, delegate (long code, string text)
            {
                LInfo(" Post " + code + " " + text);
            });
        }

        if (GUI.Button(new Rect(300, 0, 100, 45), "Load GenObj"))
        {
            Error("Load GenObj");
            string url = "External/GenerateObject/Texts/PubPanel.txt";
            
        }


    }
}
