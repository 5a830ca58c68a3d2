/*
 * Loads MT items from CT content, unloads them, saves via AssetManager, and shows or hides all.
 */
using System.Collections.Generic;
using AssemblyCSharp;

public interface IManager<MT, CT>
    where MT : IEditableObject
{
    IEnumerable<MT> Items { get; }
    
    MT Load(CT content);
    void Unload(MT item);
    void UnloadAll();
    
    void Save(AssetManager assetManager, IEnumerable<MT> items);
    void SaveAll(AssetManager assetManager);
    void ShowAll(bool show);
}
