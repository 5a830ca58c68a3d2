using AssemblyCSharp;
using UnityEngine;
using Xunit;

/// <summary>Flying through a piste: the camera rig follows the line and stops where it is told.</summary>
public class FlyThroughTests
{
	/// <summary>The sample's map opened from the start: its fly-through controller, and the camera rig it moves.</summary>
	static FlyThroughController Map(TestWorld world, out CameraController rig)
	{
		MapApp.Start(world);
		Assert.True(MapApp.Open());
		rig = CameraController.instance;
		return Terrascope.Instance.FlyThroughController;
	}

	/// <summary>A straight piste 1200 m long going north, downhill.</summary>
	static Line Piste()
	{
		return new Line(new[] { new Vector3(0, 2000, 0), new Vector3(0, 1800, 600), new Vector3(0, 1600, 1200) });
	}

	[Fact]
	public void FlyThroughFollowsThePisteAndStopsOnRequest()
	{
		using (var world = new TestWorld())
		{
			CameraController rig;
			var fly = Map(world, out rig);
			fly.StartFlyThrough(false, Piste(), "Valley Way", "Piste", null);
			Assert.True(fly.GetIsInProgress());
			// It starts above the top of the piste, looking down the line.
			Assert.Equal(2000f + fly.heightAboveLine, rig.transform.position.y, 1);
			Assert.True(rig.transform.forward.z > 0.5f);

			Engine.Run(10f, 0.1f);
			float z = rig.transform.position.z;
			Assert.InRange(z, 300f, 900f);
			Assert.True(fly.StopFlyThrough());
			Assert.False(fly.GetIsInProgress());
			Assert.False(fly.StopFlyThrough());

			// Stopped, the camera stays where it was.
			Engine.Run(1f, 0.1f);
			Assert.Equal(z, rig.transform.position.z, 3);
		}
	}

	[Fact]
	public void FlightEndsLookingAtTheWholeLineAndShortLinesAreNotFlown()
	{
		using (var world = new TestWorld())
		{
			CameraController rig;
			var fly = Map(world, out rig);
			fly.StartFlyThrough(false, new Line(new[] { new Vector3(0, 2000, 0) }), "Stub", "Piste", null);
			Assert.False(fly.GetIsInProgress());

			fly.StartFlyThrough(true, Piste(), "Valley Way", "Piste", null);
			Assert.True(fly.IsRecording);
			Engine.Run(25f, 0.1f);
			Assert.False(fly.GetIsInProgress());
			Assert.False(fly.IsRecording);
			// The rig settles on the standard view of the line: it looks at the line's middle from
			// behind it, at least minLineViewDistance away.
			Vector3 middle = new Vector3(0, 1800, 600);
			Vector3 toMiddle = middle - rig.transform.position;
			Assert.True(Vector3.Angle(rig.transform.forward, toMiddle) < 1f);
			Assert.True(toMiddle.magnitude >= rig.minLineViewDistance - 1f);
			Assert.True(rig.transform.position.z < 600f);
		}
	}
}
