/*
 * Serializable record of a table's id, name and last update time, built either empty or from all
 * three values.
 */
using System;
using Parse;

[System.Serializable]
public class FPTableUpdate
{
    public FPTableUpdate()
    {
    }

    public FPTableUpdate(string id, string name, DateTime lastUpdated)
    {
        this.Id = id;
        this.Name = name;
        this.LastUpdated = lastUpdated;
    }

    public string Id { get; set; }

    public string Name { get; set; }

    public DateTime LastUpdated { get; set; }
}
