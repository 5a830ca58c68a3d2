/*
 * Renders the scene from one or more light cameras into a shared square render texture, using a
 * replacement shader found by name, and passes a world-to-texture matrix to a material. Awake sets
 * up the cameras, creates the texture and builds the bias matrix. Each LateUpdate recreates the
 * texture when the resolution changes. With more than one cascade, it also splits the view
 * camera's depth range and moves each light camera to cover one slice.
 */
using UnityEngine;

public class RenderShadowCascades : MonoBehaviour
{
	public RenderTexture renderTexture;
	public Material shadowDepthMaterial;
	public Material testRenderTargetMaterial;
	public Camera[] cameras;
	public GameObject viewCamera;
	public int numberOfCascades = 4;
	public float frustumSplitWeight = 0.75f;
	public int totalCascadeResolution = 512;
	
	private int depthMapBpp = 24;
	private Shader replacementShader;
	private Matrix4x4 textureMatrix;
	
	public struct FrustumSplit
	{
		public float nearClipPlane;
		public float farClipPlane;
	}
	
	// Use this for initialization
	void Awake () 
	{
		replacementShader = Shader.Find("Custom/RenderDepthPlusDepthSquared");
		
		// With one cascade only the first camera is configured, and it takes the whole viewport.
		if (numberOfCascades == 1)
		{
			cameras[0].depthTextureMode = DepthTextureMode.None;
			cameras[0].SetReplacementShader(replacementShader, null);
			cameras[0].rect = new Rect(0, 0, 1, 1);
		}
		else
		{
			for (int i = 0; i < cameras.Length; ++i)
			{
				cameras[i].depthTextureMode = DepthTextureMode.None;
				cameras[i].SetReplacementShader(replacementShader, null);
			}
		}
		
		renderTexture = createNewTargetRenderTexture(totalCascadeResolution);
		setMaterialTargetTexture();
		
		// The bias matrix scales by 0.5 and offsets by 0.5, mapping clip-space -1..1 to
		// texture-space 0..1; for example, x = 0 maps to 0.5.
		textureMatrix = Matrix4x4.identity; 
	    textureMatrix[0,0] = 0.5f; 
	    textureMatrix[1,1] = 0.5f; 
	    textureMatrix[2,2] = 0.5f; 
	    textureMatrix[0,3] = 0.5f; 
	    textureMatrix[1,3] = 0.5f; 
	    textureMatrix[2,3] = 0.5f; 
	    
		if (testRenderTargetMaterial != null)
		{
			testRenderTargetMaterial.mainTexture = renderTexture;
		}
	}
	
	void Start ()
	{
		if (viewCamera == null)
		{
			viewCamera = GameObject.Find("Camera");
		}
	}
	
	void LateUpdate ()
	{
	    // Only height is compared because the texture is always created square.
	    if(totalCascadeResolution != renderTexture.height)
		{
			renderTexture = createNewTargetRenderTexture(totalCascadeResolution);
			setMaterialTargetTexture();
		}
		if (numberOfCascades > 1)
		{
			FrustumSplit[] frustums = updateFrustumSplitDistances(viewCamera.GetComponent<Camera>().nearClipPlane, viewCamera.GetComponent<Camera>().farClipPlane);
	    	updateLightViewCameraFrustums(frustums);
		}
		
		// Applied right to left: world to camera, then projection, then bias. Only cameras[0] is
		// used, so with cascades the material gets the first cascade's matrix.
		Matrix4x4 mv = textureMatrix * cameras[0].projectionMatrix * cameras[0].worldToCameraMatrix; 
		
		shadowDepthMaterial.SetMatrix("_ShadowDepthMatrix", mv);
	}
	
	private RenderTexture createNewTargetRenderTexture (int resolution)
	{
		RenderTexture newRenderTexture = new RenderTexture(totalCascadeResolution, totalCascadeResolution, depthMapBpp, RenderTextureFormat.ARGB32);
		newRenderTexture.filterMode = FilterMode.Trilinear;
		
		newRenderTexture.useMipMap = true;
		if (numberOfCascades == 1)
		{
			newRenderTexture.name = "SunDepthMapTexture";
		}
		else
		{
			newRenderTexture.name = "SunDepthMapTextureCascade";
		}
		// Every camera in the array renders into the new texture, even when there is only one
		// cascade.
		foreach (Camera cam in cameras)
		{
			cam.targetTexture = newRenderTexture;
		}
		
		return newRenderTexture;
	}

	private void setMaterialTargetTexture()
	{
		shadowDepthMaterial.SetTexture("_RenderPaintTexture", renderTexture);
	}
	
	public void SetCamerasEnabled(bool areEnabled)
	{
		// With one cascade only cameras[0] is toggled, and it is not null-checked.
		if (numberOfCascades == 1)
		{
			cameras[0].enabled = areEnabled;
		}
		else
		{
			foreach (Camera cam in cameras)
			{
				if(cam != null) cam.enabled = areEnabled;
			}
		}
	}
	
	private FrustumSplit[] updateFrustumSplitDistances (float nearDistance, float farDistance)
	{
		float k = frustumSplitWeight;
		float f = farDistance / nearDistance; //calculate f
		
		FrustumSplit[] frustums = new FrustumSplit[numberOfCascades];
		
		frustums[0].nearClipPlane = nearDistance;
		for(int i = 1; i < numberOfCascades; i++)
		{
			float p = (float)i / (float)(numberOfCascades);
			// Blends a logarithmic split with a uniform one by weight k. For near 1, far 100, 4
			// cascades and k 0.75, i = 2 gives p = 0.5, so 0.75·10 + 0.25·50.5 = 20.125.
			frustums[i].nearClipPlane = k * (nearDistance * Mathf.Pow(f, p)) + (1.0f - k) * (nearDistance + (farDistance - nearDistance) * p);
			// The previous cascade ends just past the next one's start, so 20.125 gives a far
			// plane of about 20.226.
			frustums[i-1].farClipPlane = frustums[i].nearClipPlane * 1.005f; //Adding extra 0.5% overlap
		}
		// The last cascade always ends at the view camera's far plane.
		frustums[numberOfCascades - 1].farClipPlane = farDistance;
		
		return frustums;
	}
	
	void updateLightViewCameraFrustums (FrustumSplit[] frustums)
	{
		float currentDistance = 0.0f;
		for (int i = 0; i < numberOfCascades; ++i)
	  	{
	  		float cascadeDepth = frustums[i].farClipPlane - frustums[i].nearClipPlane;
	  		
	  		cameras[i].nearClipPlane = 5.0f; //Some arbitrary  value
			cameras[i].farClipPlane = cascadeDepth - 5.0f;
			// orthographicSize is half the view height, so each box is twice the cascade depth
			// tall.
			cameras[i].orthographicSize = cascadeDepth;
			
			Vector3 currentViewDirection = viewCamera.transform.TransformDirection(Vector3.forward);
			Vector3 currentViewLeft = viewCamera.transform.TransformDirection(Vector3.left);
			// Subtracting the left vector shifts the camera right by half the depth. It then moves
			// forward past the view near plane and earlier cascades to the slice's middle.
			cameras[i].transform.position = viewCamera.transform.position 
												- currentViewLeft * (cascadeDepth / 2.0f) //Shift camera sideways to center
												+ currentViewDirection * (viewCamera.GetComponent<Camera>().nearClipPlane + currentDistance + (cascadeDepth / 2.0f)); //put into center of its orthogonal view jour viewspace
		
			// The overlap from the split is included in the accumulated distance.
			currentDistance += cascadeDepth; //Keep adding depths
	  	}
	}
}
