// TrackManager's track store: a track with its points written and read back over SimpleSQL.
using System;
using System.Collections.Generic;
using System.Linq;
using AssemblyCSharp;
using Xunit;

/// <summary>SimpleSqlDataAccess as TrackManager uses it.</summary>
public class TrackStoreTests
{
	[Fact]
	public void StoredTrackReadsBackWithItsPointsAndDeletedTracksAreFlaggedThenRemoved()
	{
		using (new TestWorld())
		{
			var start = new DateTime(2024, 3, 1, 9, 0, 0, DateTimeKind.Utc);
			var track = new TrackData { Name = "Morning Run", AreaId = "area1" };
			track.Points.Add(new PointData { Latitude = 46.1f, Longitude = 7.1f, Altitude = 1800f, Time = start });
			track.Points.Add(new PointData { Latitude = 46.2f, Longitude = 7.2f, Altitude = 1700f, Time = start.AddMinutes(3) });
			track.StartTime = start;

			var store = new SimpleSqlDataAccess("area1");
			long id = store.PersistTrack(track);
			Assert.Equal(id, store.GetLastTrackId());
			Assert.True(store.TrackNameExists("Morning Run"));

			TrackData back = store.GetTrack(id);
			Assert.Equal("Morning Run", back.Name);
			Assert.Equal("area1", back.AreaId);
			Assert.Equal(new[] { 46.1f, 46.2f }, back.Points.Select(p => p.Latitude));
			Assert.Equal(start.AddMinutes(3), back.Points[1].Time.ToUniversalTime());

			long other = store.PersistTrack(new TrackData { Name = "Second", AreaId = "area1", StartTime = start });
			store.MarkTrackAsDeleted(other);
			// Deleted tracks stay in the store, flagged, until they are removed for good.
			Assert.Equal(new[] { false, true }, store.GetAllTracks(false).Select(t => t.Deleted));
			store.DeleteTrack(other);
			Assert.Equal(new[] { id }, store.GetAllTracks(false).Select(t => t.Id));
			Assert.Null(store.GetTrack(12345));
		}
	}
}
