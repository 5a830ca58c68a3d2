using UnityEngine;

/// <summary>
/// Creates a gradient texture and assigns it to the "_Gradient" property of a material on the renderer.
/// </summary>
public class GradientTextureGenerator : MonoBehaviour
{
	/// <summary>
	/// The gradient.
	/// </summary>
	public Gradient gradient;
	/// <summary>
	/// The width of the gradient.
	/// </summary>
	public int width = 256;
	/// <summary>
	/// The format of the gradient.
	/// </summary>
	public TextureFormat format = TextureFormat.RGB24;
	/// <summary>
	/// The index of the material.
	/// </summary>
	public int materialIndex = 0;
	private Texture2D _gradientTexture;
	
	/// <summary>
	/// Creates the gradient texture and assigns it to the material.
	/// </summary>
	public void Start()
	{
		// Checks the index against sharedMaterials so it is valid for both branches below.
		if (materialIndex < 0 || materialIndex >= GetComponent<Renderer>().sharedMaterials.Length)
		{
			Debug.Log ("materilIndex is invalid!");
			return;
		}
		
		// Always creates a non-readable texture, because the trailing arguments are left at their
		// defaults.
		_gradientTexture = GradientMappingUtils.CreateGradientTexture( gradient, width, format );
			
		// Playing: per-instance materials, otherwise shared materials.
		if (Application.isPlaying)
		{
			GetComponent<Renderer>().materials[materialIndex].SetTexture("_Gradient", _gradientTexture);
		}
		else
		{
			GetComponent<Renderer>().sharedMaterials[materialIndex].SetTexture("_Gradient", _gradientTexture);
		}
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	public void OnDestroy()
	{
		if (_gradientTexture == null )
		{
			return;
		}
		
		// Destroy is only allowed in play mode. In edit mode the texture needs DestroyImmediate.
		if (Application.isPlaying)
		{
			Destroy (_gradientTexture);
		}
		else
		{
			DestroyImmediate (_gradientTexture );
		}
	}
	
	/// <summary>
	/// Call to update the shader and gradient texture script.
	/// </summary>
	public void UpdateTexture()
	{
		// Releases the old texture before Start creates a new one, so the old one is not leaked.
		OnDestroy();
		Start();
	}
}
