/*
 * Serializable record of one model-data zip of an area: its owner, zip type, platform and two
 * sizes.
 */
using UnityEngine;
using Parse;

namespace AssemblyCSharp
{
[System.Serializable]
public class FPAreaModelData
{
	public FPAreaModelData() {}
	
	public string Id {get;set;}
	public string AreaId {get;set;}
	public BigMapResources.ZipType FileType {get;set;}
	public Platform Platform {get;set;}
	public float ZipFileSizeMB {get;set;}
	public float FullFileSizeMB {get;set;}
}
}
