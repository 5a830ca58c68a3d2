/*
 * Holds one terrain tile's heightmap as a chain of detail levels, each with its own quad split
 * bytes, and reads, writes and hands out those levels. Array index 0 is the most detailed level
 * and each later index is coarser, while public LOD level numbers count the other way: level L
 * lives at index Length - L - 1, so level 0 is the coarsest. Levels are loaded either by
 * ReadBinary or by ReadJob and ReadLodJob, which move slots out, fill them on a worker thread and
 * move them back. Additive files apply per-level difference data on top of loaded levels. Combined
 * packs the two coarsest levels of many tiles into one grid file, and normals sample across tile
 * edges through the four neighbour references.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

public class AdvancedHeightmapData
{
	/** It's required to have at least one level of LOD.
	 * In case full heightmap (index 0) or some lower LOD(s) (further down the array indices) are not needed (for example because they are
	 * coming from neighbouring heightmap) they should be null, but these nulls should not be in the arrays in the beginning or in the middle,
	 * but always _after_ some non-null. */
	private HeightmapData[] hdLODs;

	public int resolution {
		get {
			// Once slot 0 is loaded its own resolution is used; otherwise resolution_ is returned,
			// which stays -1 until a binary read or Downsample sets it.
			return IsFullyLoaded() ? hdLODs[0].resolution : resolution_;
		}
	}

	public Bounds bounds {
		get {
			// Reads bounds from the last slot, the coarsest level, which the null-ordering rule
			// above requires to be loaded.
			return hdLODs[hdLODs.Length - 1].Bounds;
		}
	}

	// references to the heightmaps from neighbouring tiles
	AdvancedHeightmapData neighbourX1;
	/// <summary>
	/// X1 and Z1 are read for coordinates below 0, X2 and Z2 for coordinates above resMinusOne.
	/// </summary>
	AdvancedHeightmapData neighbourX2;
	AdvancedHeightmapData neighbourZ1;
	AdvancedHeightmapData neighbourZ2;

	/** 0 = diamond split, 1 = backslash split, 2 = slash split */
	public byte[][] quadSplitDirections;
	/// <summary>
	/// Byte lengths of each level's quad split array, indexed like hdLODs. ReadBinary records them
	/// for every level, loaded or not, so AllocateHeightmap can size an empty slot later.
	/// </summary>
	private int[] quadSplitDirectionsSizes;


	// Kept the same file id as in HeightmapData for backwards compatibility
	private const int kBinaryFileId = 1101;
	private const int kBinaryVersion = 2;

	// Kept the same file id as in the HeightmapData, but added 10000 (for no particular reason)
	private const int kAdditiveHeightmapFileId = 42061;
	private const int kAdditiveHeightmapVersion = 2;

	public AdvancedHeightmapData()
		: this(new HeightmapData())
	{
	}

	/// <summary>
	/// Full-level resolution taken from a file header or from Downsample; consulted only while slot
	/// 0 is null.
	/// </summary>
	private int resolution_ = -1;

	public AdvancedHeightmapData(HeightmapData hd_)
	{
		// Starts with a single slot, so this heightmap is both the full and the coarsest level,
		// and quadSplitDirections stays null until a binary read allocates it.
		hdLODs = new HeightmapData[] { hd_ };
	}

	public int GetLevelCount()
	{
		return hdLODs.Length;
	}

	/** If the lodLevel parameter is bigger than the last LOD stored in the array return true if LOD=that might be required by neighbouring quad */
	public bool ReadyForLOD(int lodLevel)
	{
		if (lodLevel >= hdLODs.Length) {
			Debug.LogError("There are not enough LOD levels (" + lodLevel + " >= " + hdLODs.Length + ")");
		}

		// We need one more level of LOD from the heightmaps, because
		// neighbouring quad (which doesn't have itself required LOD loaded yet)
		// can still need higher detailed LOD for proper transition zone
		if (lodLevel != hdLODs.Length - 1) {
			lodLevel++;
		}

		// Checks the last lodLevel + 1 slots, counted from the coarsest end. With Length 3,
		// lodLevel 0 is bumped to 1, so slots 2 and 1 must be loaded; lodLevel 2 is not bumped, so
		// slots 2, 1 and 0 must be.
		for (int i = 0; i <= lodLevel; ++i) {
			if (hdLODs[hdLODs.Length - i - 1] == null) {
				return false;
			}
		}

		return true;
	}

	public bool HasLOD(int index)
	{
		// index is a LOD level, not an array index: with Length 3, HasLOD(0) tests slot 2.
		return hdLODs[hdLODs.Length - index - 1] != null;
	}

	private bool IsFullyLoaded()
	{
		return hdLODs[0] != null;
	}

	public HeightmapData GetFullHeightmap()
	{
		return hdLODs[0];
	}

	public HeightmapData GetMaxAvailableHeightmap()
	{
		// Scans from slot 0, so it returns the most detailed loaded level, or null when every slot
		// is empty.
		foreach (var hdl in hdLODs) {
			if (hdl != null) {
				return hdl;
			}
		}
		return null;
	}

	public void Downsample(int newResolution)
	{
		if (!IsFullyLoaded()) {
			Debug.LogError("Can not downsample heightmap if it's not fully loaded");
		}

		if (resolution < newResolution) {
			Debug.LogError("Can not downsample heightmap, because it's already in lower resolution");
		} else if (resolution == newResolution) {
			return;
		}

		// Works on list copies so that removals keep the heightmaps, the quad split arrays and
		// their sizes aligned index by index.
		List<HeightmapData> hdLODs_ = new List<HeightmapData>(hdLODs);
		List<byte[]> quadSplitDirections_ = new List<byte[]>(quadSplitDirections);
		List<int> quadSplitDirectionsSizes_ = quadSplitDirectionsSizes == null ? null :
			new List<int>(quadSplitDirectionsSizes);

		// Drops leading levels finer than newResolution until one matches exactly, and --i
		// revisits the slot that moved into place. With [257, 129, 65] and 129, 257 is removed and
		// 129 matches, leaving [129, 65]. With 100, both 257 and 129 are removed, 65 is coarser,
		// an error is logged and [65] is kept. Each slot up to the match is read, so it must be
		// loaded.
		for (int i = 0; i < hdLODs_.Count; ++i) {
			int thisResolution = hdLODs_[i].resolution;
			if (newResolution < thisResolution) {
				hdLODs_.RemoveAt(i);
				quadSplitDirections_.RemoveAt(i);
				if (quadSplitDirectionsSizes_ != null) {
					quadSplitDirectionsSizes_.RemoveAt(i);
				}
				--i;
			} else if (newResolution == thisResolution) {
				break;
			} else {
				Debug.LogError("Failed to find resolution: " + newResolution);
				break;
			}
		}

		if (hdLODs_.Count == 0) {
			Debug.LogError("Failed to find resolution: " + newResolution);
		}

		hdLODs = hdLODs_.ToArray();
		quadSplitDirections = quadSplitDirections_.ToArray();
		if (quadSplitDirectionsSizes_ != null) {
			quadSplitDirectionsSizes = quadSplitDirectionsSizes_.ToArray();
		}

		// Recorded so that resolution still reports the new size if slot 0 is later emptied.
		resolution_ = newResolution;
	}

	public HeightmapData GetHeightmapFromLOD(int lodLevel)
	{
		// Levels outside the range are clamped: with Length 3, level 5 becomes 2 and returns slot
		// 0. A level that is not loaded is logged and null is returned.
		lodLevel = Mathf.Clamp(lodLevel, 0, hdLODs.Length - 1);
		HeightmapData hdl = hdLODs[hdLODs.Length - lodLevel - 1];
		if (hdl == null) {
			Debug.LogError("Level " + lodLevel + " is not loaded (heightmap bounds: " + bounds + ")");
		}
		return hdl;
	}

	public byte[] GetQuadSplitDirections(int lodLevel)
	{
		// Unlike GetHeightmapFromLOD this does not clamp, so lodLevel must lie in 0..Length-1.
		return quadSplitDirections[quadSplitDirections.Length - lodLevel - 1];
	}

	public float GetSampleSizeX(int lodLevel)
	{
		// Takes the coarsest level's spacing and halves it once per level: a spacing of 8 at level
		// 3 gives 8 / 8 = 1.
		var result = hdLODs[hdLODs.Length - 1].GetSampleSizeX();
		return result / (1 << lodLevel);
	}

	/// <summary>
	/// Parameters come in X1, Z1, X2, Z2 order, which differs from the field order.
	/// </summary>
	public void SetNeighbouringHeightmaps(AdvancedHeightmapData neighbourX1_, AdvancedHeightmapData neighbourZ1_, AdvancedHeightmapData neighbourX2_,
		AdvancedHeightmapData neighbourZ2_)
	{
		neighbourX1 = neighbourX1_;
		neighbourX2 = neighbourX2_;
		neighbourZ1 = neighbourZ1_;
		neighbourZ2 = neighbourZ2_;
	}

	public Vector3 GetNormalFastI(int x, int z, int s, int lodLevel)
	{
		HeightmapData hdl = GetHeightmapFromLOD(lodLevel);
		int resMinusOne = hdl.resolution - 1;
		// Each count starts at 2 because a central difference spans two steps of s.
		// GetHeightINeightboured lowers it by one when it has to clamp to this tile's edge, which
		// makes the difference one-sided.
		int countX = 2, countZ = 2;
		float hminusX = GetHeightINeightboured(x - s, z, hdl, lodLevel, resMinusOne, ref countX);
		float hplusX = GetHeightINeightboured(x + s, z, hdl, lodLevel, resMinusOne, ref countX);
		float hminusZ = GetHeightINeightboured(x, z - s, hdl, lodLevel, resMinusOne, ref countZ);
		float hplusZ = GetHeightINeightboured(x, z + s, hdl, lodLevel, resMinusOne, ref countZ);

		// At x = 0 with no neighbourX1, hminusX is h(0, z) and countX becomes 1, so the X slope is
		// (h(s) - h(0)) over a single step of sampleSize.
		float sampleSize = s * hdl.GetSampleSizeX();
		Vector3 dx = new Vector3(sampleSize * countX, hplusX - hminusX, 0.0F), dz = new Vector3(0.0F, hplusZ - hminusZ, sampleSize * countZ);
		// This is the cross product dz × dx, normalized. Its y part is sampleSize² · countX ·
		// countZ, which is positive for a positive sample size, so the normal points upward.
		Vector3 normal = new Vector3(-dz.z * dx.y, dz.z * dx.x, -dz.y * dx.x).normalized;
		return normal;
	}

	/// <summary>
	/// Only the first coordinate found outside the tile, checked x first and then z, is redirected.
	/// Neighbour coordinates are shifted by this tile's resMinusOne because adjacent tiles share
	/// their edge row: with resolution 129, x = -2 reads neighbourX1 at x = 126. The shift lines up
	/// only if the neighbour has the same resolution at lodLevel.
	/// </summary>
	private float GetHeightINeightboured(int x, int z, HeightmapData hdl, int lodLevel, int resMinusOne, ref int w)
	{
		if (x < 0) {
			if (neighbourX1 == null) {
				--w;
				return hdl.GetHeightI(0, z);
			} else {
				return neighbourX1.GetHeightI(x + resMinusOne, z, lodLevel);
			}
		}
		if (x > resMinusOne) {
			if (neighbourX2 == null) {
				--w;
				return hdl.GetHeightI(resMinusOne, z);
			} else {
				return neighbourX2.GetHeightI(x - resMinusOne, z, lodLevel);
			}
		}
		if (z < 0) {
			if (neighbourZ1 == null) {
				--w;
				return hdl.GetHeightI(x, 0);
			} else {
				return neighbourZ1.GetHeightI(x, z + resMinusOne, lodLevel);
			}
		}
		if (z > resMinusOne) {
			if (neighbourZ2 == null) {
				--w;
				return hdl.GetHeightI(x, resMinusOne);
			} else {
				return neighbourZ2.GetHeightI(x, z - resMinusOne, lodLevel);
			}
		}
		return hdl.GetHeightI(x, z);
	}

	private float GetHeightI(int x, int z, int lodLevel)
	{
		// Neighbour lookups come through here, so the neighbour clamps the level itself and logs
		// when that level is not loaded there.
		return GetHeightmapFromLOD(lodLevel).GetHeightI(x, z);
	}

	private static Stream CreateStream(String filePath, bool encryptedFile)
	{
		if (encryptedFile) {
			// Encrypted files go through Crypto.DecryptWithStream and plain ones are opened
			// directly; the BinaryReader wrapping either one closes it.
			return Crypto.DecryptWithStream(filePath);
		}

		return File.Open(filePath, FileMode.Open);
	}

	public void ReadBinary(string filePath, bool encryptedFile, HeightmapData.Buffer buffer, List<int> lodsToLoad, bool allocate)
	{
		using (BinaryReader reader = new BinaryReader(CreateStream(filePath, encryptedFile))) {
			// A wrong id or version ends the call with the instance unchanged.
			if (!HeightmapData.ReadIdAndVersion(reader, kBinaryFileId, kBinaryVersion, "AdvancedHeightmapData"))	{
				return;
			}

			// With allocate and seek both on, slots are created as needed and unselected levels
			// are skipped in the stream.
			ReadBinary(reader, buffer, lodsToLoad, allocate, true, out resolution_, ref hdLODs, ref quadSplitDirectionsSizes,
				ref quadSplitDirections);
		}
	}

	private static void ReadBinary(BinaryReader reader, HeightmapData.Buffer buffer, List<int> lodsToLoad, bool allocate, bool seek,
			out int resolution_, ref HeightmapData[] hdLODs, ref int[] quadSplitDirectionsSizes, ref byte[][] quadSplitDirections)
	{
		// Layout: full resolution, level count, one heightmap block per slot from slot 0 to the
		// coarsest, then for each slot an int byte count followed by that many quad split bytes.
		resolution_ = reader.ReadInt32();
		int lodCount = reader.ReadInt32();
		if (allocate) {
			if (lodCount != hdLODs.Length) {
				hdLODs = new HeightmapData[lodCount];
			}
		} else if (lodCount != hdLODs.Length) {
			Debug.LogError("LOD count in the file (" + lodCount + ") doesn't match allocated LOD count (" + hdLODs.Length + ")");
		}
		int lodResolution = resolution_;
		for (int i = 0; i < lodCount; ++i) {
			// lodsToLoad holds LOD levels, so slot i is level lodCount - i - 1, and null loads
			// every level. With allocate off, each selected slot must already hold an object,
			// which the read jobs arrange.
			if (lodsToLoad == null || lodsToLoad.IndexOf(lodCount - i - 1) >= 0) {
				if (allocate) {
					if (hdLODs[i] == null) {
						hdLODs[i] = new HeightmapData();
					}
				} else if (hdLODs[i] == null) {
					Debug.LogError("LOD level " + i + " should be allocated already");
				}
				hdLODs[i].ReadBinary(reader, buffer);
			} else if (seek) {
				// seek skips an unselected block by its computed size. With seek off, the stream
				// must hold no block for that level, which is what WriteBinary produces when given
				// lodsToWrite.
				reader.BaseStream.Seek(HeightmapData.GetBinaryFileSize(lodResolution, lodResolution), SeekOrigin.Current);
			}
			// Each coarser level has resolution / 2 + 1 samples, for example 257, 129, 65.
			lodResolution = lodResolution / 2 + 1;
		}

		if (allocate) {
			// When the count already matches, the existing arrays and their entries are reused.
			if (quadSplitDirections == null || lodCount != quadSplitDirections.Length) {
				quadSplitDirections = new byte[lodCount][];
				quadSplitDirectionsSizes = new int[lodCount];
			}
		} else if (lodCount != quadSplitDirections.Length) {
			Debug.LogError("LOD count in the file (" + lodCount + ") doesn't match allocated LOD count for quad splits (" +
				quadSplitDirections.Length + ")");
		}
		for (int i = 0; i < lodCount; ++i) {
			int count = reader.ReadInt32();
			// The size is stored even for skipped levels so that AllocateHeightmap can size them
			// later.
			quadSplitDirectionsSizes[i] = count;
			if (lodsToLoad == null || lodsToLoad.IndexOf(lodCount - i - 1) >= 0) {
				if (allocate) {
					if (quadSplitDirections[i] == null) {
						quadSplitDirections[i] = new byte[count];
					}
				} else if (quadSplitDirections[i] == null) {
					Debug.LogError("quadSplitDirection LOD level " + i + " should be allocated already");
				}
				reader.Read(quadSplitDirections[i], 0, count);
			} else if (seek) {
				// Counts are written for every level but bytes only for selected ones, so the seek
				// flag must match how the stream was written.
				reader.BaseStream.Seek(count, SeekOrigin.Current);
			}
		}
	}

	public void WriteBinary(string filePath)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create))) {
			writer.Write(kBinaryFileId);
			writer.Write(kBinaryVersion);
			WriteBinary(writer, null);
		}
	}

	private void WriteBinary(BinaryWriter writer, int[] lodsToWrite)
	{
		// Slot 0 must be loaded, because its resolution is written as the header.
		writer.Write(GetFullHeightmap().resolution);
		writer.Write(hdLODs.Length);
		for (int i = 0; i < hdLODs.Length; ++i) {
			if (lodsToWrite == null || lodsToWrite.Contains<int>(hdLODs.Length - i - 1)) {
				hdLODs[i].WriteBinary(writer);
			}
		}
		for (int i = 0; i < hdLODs.Length; ++i) {
			// Every count is written, even for levels whose bytes are left out, so readers can
			// record sizes and seek.
			writer.Write(quadSplitDirections[i].Length);
			if (lodsToWrite == null || lodsToWrite.Contains<int>(hdLODs.Length - i - 1)) {
				WriteQuadSplitDirection(writer, quadSplitDirections[i]);
			}
		}
	}

	public static void WriteAdditiveHeightmapData(String filePath, int lodCount, float minDiff, float maxDiff,
		int[] resolutions, float[][] heightmapDifferences)
	{
		using (BinaryWriter writer = new BinaryWriter(File.Open(filePath, FileMode.Create))) {
			writer.Write(kAdditiveHeightmapFileId);
			writer.Write(kAdditiveHeightmapVersion);
			WriteAdditiveHeightmapData(writer, lodCount, minDiff, maxDiff, resolutions, heightmapDifferences, null);
		}
	}

	private static void WriteAdditiveHeightmapData(BinaryWriter writer, int lodCount, float minDiff, float maxDiff,
		int[] resolutions, float[][] heightmapDifferences, int[] lodsToWrite)
	{
		// resolutions and heightmapDifferences are indexed like hdLODs, so resolutions[0] is the
		// full level's resolution and is checked against the target when the data is read.
		writer.Write(resolutions[0]);
		writer.Write(lodCount);
		// Each level is first written into a scratch MemoryStream only to learn its byte length.
		// That length is written for every level ahead of the data, so readers can seek past
		// levels they skip, while the data itself is written only for selected levels.
		for (int i = 0; i < lodCount; ++i) {
			// We will store a size of this heightmap data in the bytes
			MemoryStream stream_ = new MemoryStream(heightmapDifferences.Length * 4);
			using (BinaryWriter writer_ = new BinaryWriter(stream_)) {
				HeightmapData.WriteAdditiveHeightmapData(writer_, heightmapDifferences[i], minDiff, maxDiff, resolutions[i]);
				// Position is read before the using block disposes the scratch writer.
				writer.Write((int)stream_.Position);
			}
			stream_.Dispose();

			if (lodsToWrite == null || lodsToWrite.Contains<int>(lodCount - i - 1)) {
				HeightmapData.WriteAdditiveHeightmapData(writer, heightmapDifferences[i], minDiff, maxDiff, resolutions[i]);
			}
		}
	}

	public static bool ReadAdvancedHeightmapIdAndVersion(BinaryReader reader)
	{
		return HeightmapData.ReadIdAndVersion(reader, kAdditiveHeightmapFileId, kAdditiveHeightmapVersion, "Additive AdvancedHeightmapData");
	}

	/** Must be called after ReadBinary */
	public void ReadAndApplyAdditiveHeightmapData(string filePath, bool addData, List<int> lodsToLoad)
	{
		using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open))) {
			if (!HeightmapData.ReadIdAndVersion(reader, kAdditiveHeightmapFileId, kAdditiveHeightmapVersion, "Additive AdvancedHeightmapData"))	{
				return;
			}

			ReadAndApplyAdditiveHeightmapData(reader, addData, lodsToLoad, true, resolution, hdLODs);
		}
	}

	private static void ReadAndApplyAdditiveHeightmapData(BinaryReader reader, bool addData, List<int> lodsToLoad, bool seek,
		int resolution, HeightmapData[] hdLODs)
	{
		// A mismatch in header resolution or level count is logged and the call stops before any
		// level data is read, leaving every level unchanged.
		int resolution_ = reader.ReadInt32();
		if (resolution != resolution_) {
			Debug.LogError("Resolution mismatch: " + resolution_ + " != " + resolution);
			return;
		}
		int lodCount = reader.ReadInt32();
		if (lodCount != hdLODs.Length) {
			Debug.LogError("LOD level count mismatch: " + lodCount + " != " + hdLODs.Length);
			return;
		}

		// Each level block starts with its byte length. It is applied only when the slot is loaded
		// and selected; otherwise it is skipped when seek is on, and with seek off the stream must
		// hold data only for levels that get applied.
		for (int i = 0; i < hdLODs.Length; ++i) {
			int count = reader.ReadInt32();
			if (hdLODs[i] != null && (lodsToLoad == null || lodsToLoad.IndexOf(hdLODs.Length - i - 1) >= 0)) {
				hdLODs[i].ReadAndApplyAdditiveHeightmapData(reader, addData);
			} else if (seek) {
				reader.BaseStream.Seek(count, SeekOrigin.Current);
			}
		}
	}

	private void WriteQuadSplitDirection(BinaryWriter writer, byte[] quadSplitDirection)
	{
		// Writes the raw bytes with no length prefix; WriteBinary writes the count just before
		// them.
		writer.Write(quadSplitDirection);
	}


	public void AllocateHeightmap(int index)
	{
		// Converts a LOD level to a slot index. With resolution 257 and three slots, level 0 maps
		// to slot 2, giving (256 >> 2) + 1 = 65 samples, which matches the halving in ReadBinary.
		index = hdLODs.Length - index - 1;
		int lodResolution = (resolution - 1 >> index) + 1;
		Validate(index, true);
		hdLODs[index] = new HeightmapData(lodResolution);
		// Sized from the count recorded by an earlier ReadBinary. The slot must be empty, and
		// Validate only logs when it is not.
		quadSplitDirections[index] = new byte[quadSplitDirectionsSizes[index]];
	}

	public void TakeHeightmapFrom(AdvancedHeightmapData hd, int index)
	{
		// Moves one level's heightmap and quad split bytes from hd and empties hd's slot. Both
		// instances must have the same slot count, since the same index is used on each side, and
		// quad split sizes are not moved.
		index = hdLODs.Length - index - 1;
		Validate(index, true);
		hd.Validate(index, false);
		hdLODs[index] = hd.hdLODs[index];
		hd.hdLODs[index] = null;
		quadSplitDirections[index] = hd.quadSplitDirections[index];
		hd.quadSplitDirections[index] = null;
	}

	private void Validate(int index, bool shouldBeNull)
	{
		// index is a slot index here, so the messages name slots rather than LOD levels.
		if ((hdLODs[index] == null) != shouldBeNull) {
			Debug.LogError("LOD " + index + " should " + (shouldBeNull ? "not " : string.Empty) + " be allocated");
		}
		if ((quadSplitDirections[index] == null) != shouldBeNull) {
			Debug.LogError("quadSplitDirections LOD " + index + " should " + (shouldBeNull ? "not " : string.Empty) + " be allocated");
		}
	}

	public long MemoryUsed {
		get {
			long result = 0;
			// Adds each loaded heightmap and its quad split bytes; a loaded slot must also have
			// its quad split array.
			for (int i = 0; i < hdLODs.Length; ++i) {
				if (hdLODs[i] != null) {
					result += hdLODs[i].MemoryUsed + quadSplitDirections[i].Length;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Loads a set of LOD levels of hd on a worker thread, called in the order Preprocess, Run,
	/// Postprocess. Preprocess moves the selected slots into private arrays and resets hd's slots
	/// to null or -1, so hd treats them as unloaded. Run reads into those same objects without
	/// allocating, and Postprocess puts them back. lodsToLoad must not be null.
	/// </summary>
	public class ReadJob
	{
		private AdvancedHeightmapData hd;
		private List<int> lodsToLoad;
		private string heightmapPath;
		private string deltaHeightmapPath;
		private bool encryptedFile;
		private HeightmapData.Buffer buffer;
		private bool addDeltaData;

		// Data for calculation (read in a background non-Unity thread)
		private HeightmapData[] hdLODs;
		private int[] quadSplitDirectionsSizes;
		private byte[][] quadSplitDirections;


		public ReadJob(AdvancedHeightmapData hd_, List<int> lodsToLoad_,
			string heightmapPath_, bool encryptedFile_, HeightmapData.Buffer buffer_,
			string deltaHeightmapPath_, bool addDeltaData_)
		{
			hd = hd_;
			lodsToLoad = lodsToLoad_;
			heightmapPath = heightmapPath_;
			encryptedFile = encryptedFile_;
			buffer = buffer_;
			deltaHeightmapPath = deltaHeightmapPath_;
			addDeltaData = addDeltaData_;
		}

		private int lodCount {
			get {
				return hd.hdLODs.Length;
			}
		}

		public void Preprocess()
		{
			// Selected heightmaps must already exist in hd, because Run reads them with allocate
			// off.
			Preprocess(hd.hdLODs, out hdLODs, null);
			Preprocess(hd.quadSplitDirectionsSizes, out quadSplitDirectionsSizes, -1);
			Preprocess(hd.quadSplitDirections, out quadSplitDirections, null);
		}

		private void Preprocess<T>(T[] src, out T[] dst, T resetValue)
		{
			// dst has a slot for every level, but only the selected ones are filled; the rest keep
			// their defaults, which ReadBinary leaves unused with allocate off.
			dst = new T[lodCount];
			foreach (int lodLevel in lodsToLoad) {
				int lodIndex = lodCount - 1 - lodLevel;
				dst[lodIndex] = src[lodIndex];
				src[lodIndex] = resetValue;
			}
		}

		public void Run()
		{
			try {
				RunInternal();
			} catch (Exception exception) {
				Debug.LogError("Got an exception while trying to load heightmap: " + heightmapPath);
				throw exception; // To kill parent thread
			}
		}
		
		private void RunInternal()
		{
			int resolution_;
			using (BinaryReader reader = new BinaryReader(CreateStream(heightmapPath, encryptedFile))) {
				// A wrong id or version returns quietly, and Postprocess then hands back the
				// objects as they were.
				if (!HeightmapData.ReadIdAndVersion(reader, kBinaryFileId, kBinaryVersion, "AdvancedHeightmapData"))	{
					return;
				}

				ReadBinary(reader, buffer, lodsToLoad, false, true, out resolution_, ref hdLODs,
					ref quadSplitDirectionsSizes, ref quadSplitDirections);
			}

			// The delta file is never decrypted and is checked against the resolution just read
			// from the heightmap file.
			if (deltaHeightmapPath != null) {
				using (BinaryReader reader = new BinaryReader(File.Open(deltaHeightmapPath, FileMode.Open))) {
					if (!HeightmapData.ReadIdAndVersion(reader, kAdditiveHeightmapFileId, kAdditiveHeightmapVersion,
							"Additive AdvancedHeightmapData"))	{
						return;
					}

					ReadAndApplyAdditiveHeightmapData(reader, addDeltaData, lodsToLoad, true, resolution_, hdLODs);
				}
			}
		}

		public void Postprocess()
		{
			// Copies back only the selected slots, sizes included; hd's other slots keep their
			// values.
			Postprocess(hdLODs, hd.hdLODs);
			Postprocess(quadSplitDirectionsSizes, hd.quadSplitDirectionsSizes);
			Postprocess(quadSplitDirections, hd.quadSplitDirections);
		}

		private void Postprocess<T>(T[] src, T[] dst)
		{
			foreach (int lodLevel in lodsToLoad) {
				int lodIndex = lodCount - 1 - lodLevel;
				dst[lodIndex] = src[lodIndex];
			}
		}
	}

	/// <summary>
	/// Follows the same three steps for a single slot, but lodToLoad is used directly as an array
	/// index rather than a LOD level. Its files carry no id or version: the heightmap file is one
	/// heightmap block followed by an int count and that many quad split bytes, and the delta file
	/// is one additive block.
	/// </summary>
	public class ReadLodJob
	{
		private AdvancedHeightmapData hd;
		private int lodToLoad;
		private string heightmapPath;
		private string deltaHeightmapPath;
		private bool encryptedFile;
		private HeightmapData.Buffer buffer;
		private bool addDeltaData;
		
		// Data for calculation (read in a background non-Unity thread)
		private HeightmapData hdLOD;
		private int quadSplitDirectionsSize;
		private byte[] quadSplitDirections;

		public ReadLodJob(AdvancedHeightmapData hd_, int lodToLoad_,
			string heightmapPath_, bool encryptedFile_, HeightmapData.Buffer buffer_,
			string deltaHeightmapPath_, bool addDeltaData_)
		{
			hd = hd_;
			lodToLoad = lodToLoad_;
			heightmapPath = heightmapPath_;
			encryptedFile = encryptedFile_;
			buffer = buffer_;
			deltaHeightmapPath = deltaHeightmapPath_;
			addDeltaData = addDeltaData_;
		}

		public void Preprocess()
		{
			// The slot's heightmap must already exist in hd, since Run calls ReadBinary on it; a
			// missing quad split array is created in Run.
			Preprocess(ref hd.hdLODs[lodToLoad], out hdLOD, null);
			Preprocess(ref hd.quadSplitDirectionsSizes[lodToLoad], out quadSplitDirectionsSize, -1);
			Preprocess(ref hd.quadSplitDirections[lodToLoad], out quadSplitDirections, null);
		}

		/// <summary>
		/// Moves the owner's slot into the job and resets the slot, so the level is not used while
		/// the thread fills it.
		/// </summary>
		private void Preprocess<T>(ref T src, out T dst, T resetValue)
		{
			dst = default(T);
			dst = src;
			src = resetValue;
		}

		public void Run()
		{
			try {
				RunInternal();
			} catch (Exception exception) {
				Debug.LogError("Got an exception while trying to load heightmap: " + heightmapPath + ": " + exception.Message);
				Debug.LogError("Stack: " + exception.StackTrace);
				throw exception; // To kill parent thread
			}
		}
		
		private void RunInternal()
		{
			using (BinaryReader reader = new BinaryReader(CreateStream(heightmapPath, encryptedFile))) {
				hdLOD.ReadBinary(reader, buffer);
				
				int count = reader.ReadInt32();
				quadSplitDirectionsSize = count;
				if (quadSplitDirections == null) {
					// An existing array is reused and must hold at least count bytes; a new one is
					// made only when the slot had none.
					quadSplitDirections = new byte[count];
				}
				reader.Read(quadSplitDirections, 0, count);
			}
			
			if (deltaHeightmapPath != null) {
				using (BinaryReader reader = new BinaryReader(File.Open(deltaHeightmapPath, FileMode.Open))) {
					// Applied straight onto this one level, with no header or level-count check.
					hdLOD.ReadAndApplyAdditiveHeightmapData(reader, addDeltaData);
				}
			}
		}
		
		public void Postprocess()
		{
			// All three values are written back, so the slot's size becomes the count read from
			// the file.
			Postprocess(hdLOD, ref hd.hdLODs[lodToLoad]);
			Postprocess(quadSplitDirectionsSize, ref hd.quadSplitDirectionsSizes[lodToLoad]);
			Postprocess(quadSplitDirections, ref hd.quadSplitDirections[lodToLoad]);
		}

		private void Postprocess<T>(T src, ref T dst)
		{
			dst = src;
		}
	}

	/// <summary>
	/// Reads and writes LOD levels 0 and 1, the two coarsest, for many tiles in one stream. The
	/// stream starts with a header holding id, version, the grid's x length, z length and tile
	/// count, followed by tile blocks that carry no id or version of their own.
	/// </summary>
	public class Combined
	{
		// Kept old values for the backwards compatibility
		private const int kFileId = 3149;
		private const int kVersion = 0;

		// Kept old values + 45000 for backwards compatibility
		private const int kAdditiveFileId = 56397;
		private const int kAdditiveVersion = 0;

		public Combined()
		{
		}

		private static int[] kLODs {
			get {
				// Returns a fresh array on each call, so callers cannot alter the shared level
				// list.
				return new int[] {0, 1};
			}
		}

		public static BinaryReader ReadHeader(String filePath, bool encryptedFile, BigMapGrid grid)
		{
			return ReadHeader(filePath, encryptedFile, grid, kFileId, kVersion, "AdvancedHeightmapData.Combined");
		}

		public static BinaryReader ReadAdditiveHeightmapHeader(String filePath, BigMapGrid grid)
		{
			// The additive combined file is never decrypted.
			return ReadHeader(filePath, false, grid, kAdditiveFileId, kAdditiveVersion, "Additive AdvancedHeightmapData.Combined");
		}

		private static BinaryReader ReadHeader(String filePath, bool encryptedFile, BigMapGrid grid, int id, int version, String name)
		{
			// On success the caller owns the returned reader, positioned just after the header,
			// and must close it. On any mismatch the reader is closed here and null is returned.
			BinaryReader reader = new BinaryReader(CreateStream(filePath, encryptedFile));

			if (!HeightmapData.ReadIdAndVersion(reader, id, version, name))	{
				reader.Close();
				return null;
			}

			int x = reader.ReadInt32();
			int z = reader.ReadInt32();
			int count = reader.ReadInt32();
			if (x != grid.GetLengthX() || z != grid.GetLengthZ() || count != grid.GetTileCount()) {
				Debug.LogError("Read grid (x: " + x + ", z: " + z + ", tiles: " + count + ") doesn't match with target grid (x: " +
					grid.GetLengthX() + ", z: " + grid.GetLengthZ() + ", tiles: " + grid.GetTileCount() + ")");
				reader.Close();
				return null;
			}

			return reader;
		}

		public static void Read(BinaryReader reader, AdvancedHeightmapData hd, HeightmapData.Buffer buffer)
		{
			// allocate on and seek off: only levels 0 and 1 are read, and the stream holds no
			// blocks for the other levels, matching Write. When the array is newly created with
			// more than two levels, slot 0 stays null, so resolution falls back to the resolution_
			// read here.
			ReadBinary(reader, buffer, new List<int>(kLODs), true, false, out hd.resolution_, ref hd.hdLODs,
				ref hd.quadSplitDirectionsSizes, ref hd.quadSplitDirections);
		}

		public static void ReadAndApplyAdditiveHeightmapData(BinaryReader reader, AdvancedHeightmapData hd, bool addData)
		{
			// Uses the same fixed levels with seek off, so those slots must be loaded to keep the
			// stream aligned.
			AdvancedHeightmapData.ReadAndApplyAdditiveHeightmapData(reader, addData, new List<int>(kLODs), false, hd.resolution, hd.hdLODs);
		}

		public static void WriteHeader(BinaryWriter writer, BigMapGrid grid)
		{
			WriteHeader(writer, grid, kFileId, kVersion);
		}

		public static void WriteAdditiveHeightmapHeader(BinaryWriter writer, BigMapGrid grid)
		{
			WriteHeader(writer, grid, kAdditiveFileId, kAdditiveVersion);
		}

		private static void WriteHeader(BinaryWriter writer, BigMapGrid grid, int id, int version)
		{
			writer.Write(id);
			writer.Write(version);
			writer.Write(grid.GetLengthX());
			writer.Write(grid.GetLengthZ());
			writer.Write(grid.GetTileCount());
		}

		public static void Write(BinaryWriter writer, AdvancedHeightmapData hd)
		{
			// Writes the header, blocks for levels 0 and 1 only, and every quad split count; hd
			// must still have slot 0 loaded for the header resolution.
			hd.WriteBinary(writer, kLODs);
		}

		public static void WriteAdditiveHeightmapData(BinaryWriter writer, int lodCount, float minDiff, float maxDiff,
				int[] resolutions, float[][] heightmapDifferences)
		{
			// Writes every level's byte length but data only for levels 0 and 1, the layout
			// Combined.ReadAndApplyAdditiveHeightmapData expects.
			AdvancedHeightmapData.WriteAdditiveHeightmapData(writer, lodCount, minDiff, maxDiff, resolutions, heightmapDifferences, kLODs);
		}
	}
}
