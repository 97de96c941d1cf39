/*
 * Serializable data for the catalog: GameDataList holds the games and the categories, and each
 * game carries its category, version and executable path segments.
 */
using System;

#region Game

[Serializable]
public class GameData
{
    public string name;
    public string display_name;
    public string description;
    public string[] exe_path;
    public string category;
    public string version;
    /// <summary>
    /// New entries start enabled.
    /// </summary>
    public bool enabled = true;
}

#endregion

#region Category

[Serializable]
public class CategoryData
{
    public string name;
    public ColorData colors;
}

[Serializable]
public class ColorData
{
    public int[] bottom_left;
    public int[] middle;
    public int[] top_right;
}

#endregion

[Serializable]
public class GameDataList
{
    public GameData[] games;
    public CategoryData[] categories;
}
