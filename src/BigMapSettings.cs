/*
 * Serializable settings hold the level counts and resolutions for terrain meshes, textures,
 * gradients and procedural textures. Each resolution is derived by shifting a first-mipmap
 * resolution left by a level count, so every extra mipmap or LOD level doubles the size. The
 * nested Texture struct bundles one texture kind's counts and lists that kind's tile files.
 * Negative lod values stand for mipmaps, and each LOD level i is split into 2^i by 2^i sub-tiles.
 * GetSettings builds such a Texture for a folder kind.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BigMapSettings
{
    public const int kVersion = 2;

    public int meshMipmapCount;
    public int meshLODCount = 5;

    [System.Obsolete("Combined files are alwyas used, left only for pipeline to serialize")]
    public bool useCombinedHeightmapFiles = true;

    public int heightmapResolution = 1025;

    public int textureMipmapCount = 2;
    public int textureLODCount = 3;
    public int textureFirstMipmapResolution = 256;

    public int gradientMipmapCount = 2;
    public int gradientLODCount = 1;
    public int gradientFirstMipmapResolution = 256;

    public int proceduralTextureMipmapCount = 2;
    public int proceduralTextureLODCount = 1;
    public int proceduralTextureFirstMipmapResolution = 256;

    [System.Obsolete("Procedural textures are always enabled for old builds, left only for pipeline to serialize", true)]
    public bool useProceduralTextures = true;

    [System.Obsolete("Procedural textures are always enabled as satellite images for old builds, left only for pipeline to serialize", true)]
    public bool useSatelliteAsProceduralTexture = true;

    public int version = 1;

    public int GetMeshLevelCount()
    {
        return meshMipmapCount + meshLODCount;
    }

    public int GetMeshMaxStep()
    {
        // Subtraction binds tighter than the shift, so this is 1 << (levels - 1). With the
        // defaults 0 + 5 levels, the result is 1 << 4 = 16.
        return 1 << GetMeshLevelCount() - 1;
    }

    public int GetGradientFullResolution()
    {
        // This evaluates as first << (mipmaps + LODs - 1). With the defaults, 256 << (2 + 1 - 1) =
        // 1024.
        return gradientFirstMipmapResolution << gradientMipmapCount + gradientLODCount - 1;
    }

    public int GetProceduralTextureFullResolution()
    {
        return proceduralTextureFirstMipmapResolution << proceduralTextureMipmapCount + proceduralTextureLODCount - 1;
    }

    public int GetTextureLOD0Resolution()
    {
        // This is the resolution after all mipmap doublings, before any LOD split. With the
        // defaults, 256 << 2 = 1024.
        return textureFirstMipmapResolution << textureMipmapCount;
    }

    public int GetGradientLOD0Resolution()
    {
        return gradientFirstMipmapResolution << gradientMipmapCount;
    }

    public int GetProceduralTextureLOD0Resolution()
    {
        return proceduralTextureFirstMipmapResolution << proceduralTextureMipmapCount;
    }

    /// <summary>
    /// Problems are only logged and nothing is thrown. The checks cover texture and gradient
    /// settings.
    /// </summary>
    public void Validate()
    {
        Validate(meshLODCount, textureLODCount, textureMipmapCount, "texture");
        Validate(meshLODCount, gradientLODCount, gradientMipmapCount, "gradient");
    }

    private static void Validate(int meshLODCount, int lodCount, int mipmapCount, string name)
    {
        // A texture kind may have at most as many LODs as the mesh. Equal counts pass.
        if (meshLODCount < lodCount)
            Debug.LogError("There are more " + name + " LODs (" + lodCount + ") than mesh LODs (" + meshLODCount + ")");
        if (mipmapCount <= 0)
            Debug.LogError(name + "s must have at least one mipmap level");
    }

    public struct Texture
    {
        public int mipmapCount;
        public int lodCount;
        public int firstMipmapResolution;

        public Texture(int mipmapCount_, int lodCount_, int firstMipmapResolution_)
        {
            mipmapCount = mipmapCount_;
            lodCount = lodCount_;
            firstMipmapResolution = firstMipmapResolution_;
        }

        public int GetLOD0Resolution()
        {
            return firstMipmapResolution << mipmapCount;
        }


        public struct FilePath
        {
            public FilePath(int lod_, int subX_, int subZ_)
            {
                lod = lod_;
                subX = subX_;
                subZ = subZ_;
            }

            public string RelativeFolder()
            {
                // A negative lod is a mipmap. GetLODSubPath receives the lod clamped at zero and
                // the mipmap index -lod. For example, lod -2 gives (0, 2) and lod 1 gives (1, 0).
                return AssetManager.GetLODSubPath(Mathf.Max(0, lod), -Mathf.Min(0, lod));
            }

            public string RelativeFilepath(string tileFileName)
            {
                return RelativeFolder() + TerrainTexturePool.GetTextureFileNameWithoutExtension(lod, tileFileName, subX, subZ);
            }

            public int lod;
            public int subX;
            public int subZ;
        }

        public IEnumerable<FilePath> RelativeFilePaths()
        {
            // Mipmaps come first, as lod -1 down to -mipmapCount. Their subX and subZ of -1 mark a
            // file without sub-tiles.
            for (int i = 1; i <= mipmapCount; ++i)
                yield return new FilePath(-i, -1, -1);
            for (int i = 0; i < lodCount; ++i)
            {
                // LOD i holds 2^i by 2^i sub-tiles, so with lodCount 3 the LODs yield 1 + 4 + 16
                // paths.
                int count = 1 << i;
                for (int xx = 0; xx < count; ++xx)
                    for (int zz = 0; zz < count; ++zz)
                        yield return new FilePath(i, xx, zz);
            }
        }

        public bool IsLowestMipMap(FilePath file)
        {
            // For example, with mipmapCount 2 only lod -1 matches. Files with lod 0 or higher
            // never match.
            return file.lod < 0 && -file.lod == mipmapCount - 1;
        }
    }

    public Texture GetSettings(AssetManager.TexturesFolder folder)
    {
        switch(folder)
        {
            case AssetManager.TexturesFolder.Textures:
                return new Texture(textureMipmapCount, textureLODCount, textureFirstMipmapResolution);
            case AssetManager.TexturesFolder.Gradients:
                return new Texture(gradientMipmapCount, gradientLODCount, gradientFirstMipmapResolution);
            case AssetManager.TexturesFolder.ProceduralTextures:
                return new Texture(proceduralTextureMipmapCount, proceduralTextureLODCount, proceduralTextureFirstMipmapResolution);
            default:
                Debug.LogError("Unknown folder type: " + folder);
                // Zero counts make RelativeFilePaths of this result yield no paths at all.
                return new Texture(0, 0, 0);
        }
    }
}
