/*
 * Batches icons keyed by GUID into shared meshes, with one sub-mesh per distinct texture and
 * color. AddIcon and UpdateIcon change the item set through the base class, and UpdateIcon calls
 * InvalidateMeshData when an icon's look changes. The base class groups items with SameMaterial
 * and calls the BuildSubMesh override. That override builds four vertices per icon at the icon's
 * position and stores the corner offsets in the UVs. Each material group then gets its own clone
 * of the template material and its own triangle list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BillboardRenderer : BatchedRendererBaseT<BillboardRenderer.SubMesh, BillboardRenderer.Billboard>
{
	public class SubMesh : BatchedRendererBaseT<BillboardRenderer.SubMesh, BillboardRenderer.Billboard>.SubMesh
	{
	}

	public class Billboard : BatchedRendererBaseT<BillboardRenderer.SubMesh, BillboardRenderer.Billboard>.Item
	{
		public Vector3 position;

		public float size;

		public Texture texture;

		public Color color;

		/// <summary>
		/// Billboards whose texture and color both match share one material and one sub-mesh; a
		/// difference in either starts a new group.
		/// </summary>
		public override bool SameMaterial(BillboardRenderer.Billboard item)
		{
			return this.texture == item.texture && this.color == item.color;
		}

		public virtual void SetupMaterial(Material mat)
		{
			mat.mainTexture = this.texture;
			mat.color = this.color;
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				this.guid,
				" ",
				this.texture.name,
				" ",
				this.color
			});
		}
	}

	/// <summary>
	/// Template set by BuildBillboardRenderer; BuildSubMesh clones it once per material group and
	/// does not change it.
	/// </summary>
	protected Material material;

	/// <summary>
	/// Vertex count after adding newItem, at four per quad: a sub-mesh holding 3 items gives (3 +
	/// 1) * 4 = 16.
	/// </summary>
	protected override int GetVertexCount(BillboardRenderer.SubMesh submesh, BillboardRenderer.Billboard newItem)
	{
		return (submesh.items.Count + 1) * 4;
	}

	/// <summary>
	/// An existing GUID is logged and replaced, so a GUID never appears twice.
	/// </summary>
	public virtual void AddIcon(Guid guid, Vector3 position, float size, Texture texture, Color color)
	{
		BillboardRenderer.Billboard billboard = this.FindItem(guid);
		if (billboard != null)
		{
			Debug.LogError("Billboard with GUID " + guid + " already exists. Removing old one", this);
			this.RemoveItem(guid, true);
		}
		billboard = new BillboardRenderer.Billboard();
		billboard.guid = guid;
		billboard.position = position;
		billboard.size = size;
		billboard.texture = texture;
		billboard.color = color;
		this.AddItem(billboard);
	}

	public void UpdateIcon(Guid guid, Texture newTexture, Color newColor)
	{
		BillboardRenderer.Billboard item = this.FindItem(guid);
		if (item == null)
		{
			Debug.LogError(string.Concat(new object[]
			{
				"Item with GUID ",
				guid,
				" doesn't exist\n\n ",
				this.ItemsToString()
			}), this);
			return;
		}
		// The mesh is invalidated only when texture or color actually change; position and size
		// are not updatable here.
		if (item.texture != newTexture || item.color != newColor)
		{
			item.texture = newTexture;
			item.color = newColor;
			this.InvalidateMeshData();
			return;
		}
	}

	private Mesh BuildSubMesh(BillboardRenderer.SubMesh sub)
	{
		Vector3[] positions = new Vector3[sub.items.Count * 4];
		Vector2[] uvs = new Vector2[positions.Length];
		int index = 0;
		foreach (BillboardRenderer.Billboard billboard in sub.items)
		{
			// All four corners sit on the icon center, so the quad is not spread out on the CPU;
			// the signed size offsets in the UVs carry each corner's direction.
			positions[index] = (positions[index + 1] = (positions[index + 2] = (positions[index + 3] = billboard.position)));
			float size = billboard.size;
			uvs[index] = new Vector2(-size, -size);
			uvs[index + 1] = new Vector2(size, -size);
			uvs[index + 2] = new Vector2(-size, size);
			uvs[index + 3] = new Vector2(size, size);
			index += 4;
		}
		return new Mesh
		{
			vertices = positions,
			uv = uvs
		};
	}

	/// <summary>
	/// Vertices are counted for every item so indices match the layout from BuildSubMesh, but
	/// triangles are written only for items in matIndex, so quadCount must equal that item count.
	/// With material indices [0, 1, 0] and matIndex 0, the result is 0,3,1,0,2,3,8,11,9,8,10,11.
	/// </summary>
	private static int[] FillQuadTriangles(BillboardRenderer.SubMesh sub, List<int> materialIndices, int matIndex, int quadCount)
	{
		int[] triangles = new int[quadCount * 6];
		int vertexIndex = 0;
		int triangleIndex = 0;
		for (int i = 0; i < sub.items.Count; i++)
		{
			if (materialIndices[i] == matIndex)
			{
				int baseVertex = vertexIndex;
				triangles[triangleIndex++] = baseVertex;
				triangles[triangleIndex++] = baseVertex + 3;
				triangles[triangleIndex++] = baseVertex + 1;
				triangles[triangleIndex++] = baseVertex;
				triangles[triangleIndex++] = baseVertex + 2;
				triangles[triangleIndex++] = baseVertex + 3;
			}
			vertexIndex += 4;
		}
		return triangles;
	}

	protected override Mesh BuildSubMesh(BillboardRenderer.SubMesh sub, List<BillboardRenderer.Billboard> differentMaterials, List<int> materialIndices, out Material[] newMaterials)
	{
		Mesh mesh = this.BuildSubMesh(sub);
		mesh.subMeshCount = differentMaterials.Count;
		newMaterials = new Material[mesh.subMeshCount];
		for (int i = 0; i < differentMaterials.Count; i++)
		{
			BillboardRenderer.Billboard billboard = differentMaterials[i];
			// Counted first so FillQuadTriangles can size its array exactly.
			int quadCount = 0;
			for (int j = 0; j < sub.items.Count; j++)
			{
				if (materialIndices[j] == i)
				{
					quadCount++;
				}
			}
			Material mat = UnityEngine.Object.Instantiate<Material>(this.material);
			billboard.SetupMaterial(mat);
			newMaterials[i] = mat;
			int[] triangles = BillboardRenderer.FillQuadTriangles(sub, materialIndices, i, quadCount);
			mesh.SetTriangles(triangles, i);
		}
		return mesh;
	}

	public static T BuildBillboardRenderer<T>(string name, Material material) where T : BillboardRenderer
	{
		GameObject gameObject = new GameObject(typeof(T).Name + "-" + name);
		T renderer = gameObject.AddComponent<T>();
		renderer.material = material;
		renderer.AddSubMeshRenderer(gameObject);
		return renderer;
	}
}
