// The area catalogue read from the Parse store by FPUpdateManager: the areas of the app's activity whose "Active" expression holds.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using AssemblyCSharp;
using Parse;
using UnityEngine;
using Xunit;

/// <summary>FPUpdateManager.GetAreasFromParse over the shipped catalogue (data/parse) and rows added to it.</summary>
public class AreaCatalogueTests
{
	static ParseObject Area(string name, string activityId, string active)
	{
		var row = new ParseObject("Area");
		row["Name"] = name;
		row["Country"] = "Sampleland";
		row["Activity"] = ParseObject.CreateWithoutData("Activity", activityId);
		if (active != null) row["Active"] = active;
		return row;
	}

	static string[] Areas(FPManager fp, FPUpdateManager update)
	{
		fp.cacheObject = new FPCacheObject();
		bool done = false;
		update.StartCoroutine(Run(update.GetAreasFromParse(new CoroutineResult<bool>()), () => done = true, update));
		Assert.True(MapScene.RunUntil(() => done, 0.1f));
		return fp.cacheObject.AreaList.Select(a => a.Name).OrderBy(n => n).ToArray();
	}

	static IEnumerator Run(IEnumerator inner, Action done, MonoBehaviour owner)
	{
		yield return owner.StartCoroutine(inner);
		done();
	}

	[Fact]
	public void OnlyTheActivitysAreasWhoseActiveExpressionHoldsAreListed()
	{
		using (var world = new TestWorld())
		{
			ParseUtils.MaxRetries = 0;
			Directory.CreateDirectory(ParseClient.StoreFolder);
			foreach (string file in Directory.GetFiles(Path.Combine(MapScene.DataFolder, "parse")))
				File.Copy(file, Path.Combine(ParseClient.StoreFolder, Path.GetFileName(file)));
			// Version 1.0 of the Ski app; an area for older versions, one without an expression, one of another activity.
			Variants.RegisterApplicationInfo(ApplicationType.Ski);
			ParseObject.SaveAllAsync(new[] { Area("Old", "DvYaue9yTC", "Version < 1.0"), Area("Draft", "DvYaue9yTC", null), Area("Summer", "hikeActvty", "true") }).Wait();
			FPManager fp = null;
			FPUpdateManager update = null;
			Engine.Build(() =>
			{
				var go = new GameObject("FPManager");
				fp = go.AddComponent<FPManager>();
				update = go.AddComponent<FPUpdateManager>();
				update.GetOnlyActiveAreas = true;
			});

			// An area without an expression is kept (and logged).
			Assert.Equal(new[] { "Draft", "SampleValley" }, Areas(fp, update));
			// A filter keeps only the matching area.
			update.SetAreaFilter(new CountryArea("Sampleland", "SampleValley"));
			Assert.Equal(new[] { "SampleValley" }, Areas(fp, update));
		}
	}
}
