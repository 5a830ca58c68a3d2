// The scenes and Resources prefabs the code loads by name, each built in code from the project's own components.
using UnityEngine;

namespace Host
{
	public static class Scenes
	{
		/// <summary>The first scene: the one that holds SceneLoader and ApplicationController.</summary>
		public const string First = "Startup";

		public static void Register(Options options)
		{
			// The startup scene's components join as their classes come into the build (see README).
			Engine.RegisterScene(First, () => new GameObject("Startup"));
		}
	}
}
