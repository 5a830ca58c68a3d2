/*
 * Extends the base layer manager: setting a terrain material shows terrain zones only for the DSM
 * type and tells the terrain facade whether the material uses gradients.
 */
using AssemblyCSharp;
using static BigMap;
using UnityEngine;

public class LayerManager : BaseLayerManager
{
    public TerrainZones terrainZones;

	protected override void SetMaterial(Material mat, TerrainType terrainType)
	{
		base.SetMaterial(mat, terrainType);
		terrainZones.DisplayZones(terrainType == TerrainType.DSM);
		TerrainFacade.Instance.SetGradientsUsed(UseGradients(mat));
	}
	
	protected override void DrawGradientKey()
	{
		base.DrawGradientKey();
            if (Terrascope.Instance.isPopupOpen() == false)
            {
            }
	}

	protected override void DrawAltitudeKey()
	{
		base.DrawAltitudeKey();
            if (Terrascope.Instance.isPopupOpen() == false)
            {
            }
	}

	protected override void HideAllKeys()
	{
		// Each key menu is null-checked, since either instance may be absent.
		if(MenuControllerKeyGradientMenu.instance != null)
			MenuControllerKeyGradientMenu.instance.Hide();
		if(MenuControllerKeyAltitudeMenu.instance != null)
			MenuControllerKeyAltitudeMenu.instance.Hide();
		base.HideAllKeys();
	}
}
