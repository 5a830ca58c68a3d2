/*
 * Static helpers sort the map's zip archive kinds into groups and load Unity AssetBundles from
 * local files through coroutines. LoadAsset runs LoadAssetBundle on the given MonoBehaviour and
 * waits for it to finish. It then loads one asset by id and type, unloads the bundle and disposes
 * the WWW request. Results travel back through CoroutineResult holders, because a coroutine cannot
 * return a value to its caller.
 */
using UnityEngine;
using System.Collections;

public class BigMapResources
{
    public static string FileURI
    {
        get { return "file://"; }
    }

    public static bool IsPlatformSpecificZip(ZipType type)
    {
        return type == ZipType.SurroundingTerrain ||
                type == ZipType.Zones ||
                type == ZipType.Textures ||
                type == ZipType.Gradients ||
                type == ZipType.ProceduralTextures;
    }

    public static bool OnlySummer(ZipType type)
    {
        return type == ZipType.OSM;
    }

    public static bool IsZipUsed(ZipType type)
    {
        return type != ZipType.ProceduralTextures;
    }

    public static bool HasStreamingBase(ZipType type)
    {
        return type == ZipType.Heightmaps ||
                type == ZipType.Textures ||
                type == ZipType.ProceduralTextures ||
                type == ZipType.Gradients;
    }

    public enum ZipType
    {
        Configs,
        Content,
        Heightmaps,
        MapObjects,
        Gradients,
        SurroundingTerrain,
        Zones,
        Textures,

        /// <summary>
        /// The attribute only warns and does not raise an error, so the helper methods above can
        /// still compare against this member.
        /// </summary>
        [System.Obsolete("ProceduralTextures should not be used - we've dropped support for it in runtime code")]
        ProceduralTextures,
        OSM,
    }

    /// <summary>
    /// The caller must dispose the WWW left in resultRequest after this coroutine ends, as
    /// LoadAsset does. result stays null on any failure.
    /// </summary>
    public static IEnumerator LoadAssetBundle(string path, bool encryptedFile, CoroutineResult<WWW> resultRequest, CoroutineResult<AssetBundle> result)
    {
        path = path.Replace(" ", "%20");

        // result is cleared first, so a failed download or a bundle that does not load leaves the
        // caller with null rather than an older value.
        result.val = null;
        WWW request = new WWW(path);
        {
            yield return request;

            if (request.error != null)
            {
                Debug.LogError("Failed to load AssetBundle ('" + request.url + "' | '" + path + "'): " + request.error);
            }
            else
            {
                if (encryptedFile)
                {
                    byte[] tmpBytes = request.bytes;

                    // The decrypted bytes are read from the same array that was passed in, so this
                    // relies on Decrypt changing the array in place.
                    Crypto.Decrypt(tmpBytes);
                    AssetBundleCreateRequest acr = AssetBundle.LoadFromMemoryAsync(tmpBytes);
                    yield return acr;

                    result.val = acr.assetBundle;
                }
                else
                {
                    result.val = request.assetBundle;
                }

                if (result.val == null)
                {
                    Debug.LogError("AssetBundle is null ('" + request.url + "' | '" + path + "')");
                }
            }

            // The request is handed back on success and on failure alike, so the caller can always
            // dispose it.
            resultRequest.val = request;
        }
    }

    public static IEnumerator LoadAsset<T>(string path, bool encryptedFile, string id, CoroutineResult<T> result, MonoBehaviour coroutineOwner) where T : class
    {
        CoroutineResult<WWW> assetBundleRequest = new CoroutineResult<WWW>();
        CoroutineResult<AssetBundle> resultAssetBundle = new CoroutineResult<AssetBundle>();
        // Yielding the Coroutine returned by StartCoroutine suspends this method until the nested
        // load has fully finished.
        yield return coroutineOwner.StartCoroutine(LoadAssetBundle(FileURI + path, encryptedFile, assetBundleRequest, resultAssetBundle));

        if (resultAssetBundle.val == null)
        {
            Debug.LogError("AssetBundle is null");
        }
        else
        {
            AssetBundleRequest abRequest = resultAssetBundle.val.LoadAssetAsync(id, typeof(T));
            yield return abRequest; 
            result.val = abRequest.asset as T;
            if (result.val == null)
            {
                Debug.LogError("Failed to load asset (" + abRequest.asset + ") of type " + typeof(T).Name + " from: '" + path + "'");
            }

            // Unload(false) releases the bundle but keeps objects already loaded from it, so
            // result.val stays usable.
            resultAssetBundle.val.Unload(false);
        }

        // The request is disposed even when the bundle failed to load, because LoadAssetBundle
        // always sets it.
        assetBundleRequest.val.Dispose();
    }
}
