/*
 * Serializable store record holding a Parse object id and a name.
 */
using UnityEngine;
using Parse;

namespace AssemblyCSharp
{
	[System.Serializable]
	public class FPStore
	{
		public FPStore()
		{
		}
		
		public string Id { get; set; }
		
		public string Name { get; set; }
	}
}
