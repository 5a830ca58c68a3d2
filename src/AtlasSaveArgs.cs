/// <summary>
/// Bundles the token, terrascope, map and edited-only flag for a save, plus the CoroutineResult
/// that receives its AtlasResult outcome.
/// </summary>
public class AtlasSaveArgs {
	public string token;
	public Terrascope terrascope;
	public AtlasMap map;
	public bool saveEditedOnly;
	public CoroutineResult<AtlasResult> result;
	
	public AtlasSaveArgs (string token, Terrascope terrascope, AtlasMap map, bool saveEditedOnly, CoroutineResult<AtlasResult> result) {
		this.token = token;
		this.terrascope = terrascope;
		this.map = map;
		this.saveEditedOnly = saveEditedOnly;
		this.result = result;
	}
}
