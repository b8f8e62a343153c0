/*
 * Test client that starts Net as a client and shows raw RGB frames on the /VideoFrame object's
 * material.
 */
using UnityEngine;
using System;

public class ClientTest : MonoBehaviour
{
    private Texture2D videoFrame;
    private Net net;
    private String serverIP;

    void Awake()
    {
        // A 176 by 144 RGB24 texture, so SetVideoFrame expects 176 * 144 * 3 = 76032 bytes.
        videoFrame = new Texture2D(176, 144, TextureFormat.RGB24, false);

        MeshRenderer mr = GameObject.Find("/VideoFrame").GetComponent<MeshRenderer>();
        mr.material.mainTexture = videoFrame;

        net = GameObject.Find("/Net").GetComponent<Net>();
    }

    void Start()
    {
        net.StartClient();
    }

	void Update () 
    {
	}

    public void SetVideoFrame(byte[] pixels)
    {
        videoFrame.SetPixels32(ByteToColor32Array(pixels));
        // Apply uploads the changed pixels so the material shows the new frame.
        videoFrame.Apply();
    }

    private Color32[] ByteToColor32Array(byte[] bytes)
    {
        // Every three input bytes become one Color32 in the order red, green, blue.
        Color32[] color32s = new Color32[bytes.Length / 3];
        
        int j = 0;
        
        for (int i = 0; i < bytes.Length; i += 3)
        {
            color32s[j] = new Color32(bytes[i], bytes[i + 1], bytes[i + 2], 1);
            j++; 
        }

        return color32s;
    }
}
