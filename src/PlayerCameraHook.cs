/*
 * Relays the camera's pre-cull, pre-render and post-render messages to C# events, so other scripts
 * can hook rendering without sitting on the camera.
 */
using System;
using UnityEngine;

public class PlayerCameraHook : MonoBehaviour
{
    public event Action PreRender;
    public event Action PreCull;
    public event Action PostRender;

    protected void OnPreRender()
    {
        if(PreRender != null)
        {
            PreRender();
        }
    }

    protected void OnPreCull()
    {
        if(PreCull != null)
        {
            PreCull();
        }
    }

    protected void OnPostRender()
    {
        if(PostRender != null)
        {
            PostRender();
        }
    }
}
