/*
 * Each frame, while this object's Canvas has no camera, switches it to screen-space-camera mode
 * and assigns the main camera.
 */
using UnityEngine;

public class SetRenderCameraInCanvasComponent : MonoBehaviour
{
    private Canvas CanvasComponent;
    
    private void Awake()
    {
        CanvasComponent = gameObject.GetComponent<Canvas>();
    }

    private void Update()
    { 
        // Camera.main can be null, so the check repeats every frame until a camera is assigned.
        if(CanvasComponent != null && CanvasComponent.worldCamera == null)
        {
            CanvasComponent.renderMode = RenderMode.ScreenSpaceCamera;
            CanvasComponent.worldCamera = Camera.main;
        }
    }
}
