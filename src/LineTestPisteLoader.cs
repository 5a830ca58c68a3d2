/*
 * On start, calls LoadLines with "Pistes" as both the data list name and the resources folder
 * name.
 */
using UnityEngine;

public class LineTestPisteLoader : MonoBehaviour
{
    public Material lineMaterial;

    void Start()
	{
        LoadLines("Pistes", "Pistes");
    }

    void LoadLines(string dataListName, string resourcesFolderName)
    {
    }
}
