using UnityEngine;
using UnityEngine.UI;

public class GridLayoutUpdater : MonoBehaviour
{
    public float cellPerColumn;
    public bool highResolutionEnabled;
    
    public Vector2 spaceBetweenCells;
    
    private GridLayoutGroup gridLayoutGroup;
    private bool layoutNeedsUpdate;
    
    private System.Collections.IEnumerator Start()
    {
        gridLayoutGroup = GetComponent<GridLayoutGroup>();
        
        cellPerColumn = SettingsManager.Instance.GetSettingValue<int>("gamesPerRow");
        highResolutionEnabled = SettingsManager.Instance.GetSettingValue<bool>("highResolutionEnabled");
        // S'abonner aux événements pour la mise à jour automatique
        SettingsManager.Instance.SubscribeToSettingChange("gamesPerRow", OnGamesPerRowChanged);
        SettingsManager.Instance.SubscribeToSettingChange("highResolutionEnabled", OnHighResolutionEnabledChanged);
        yield return null;
        // Ajuster la taille des cellules au démarrage
        UpdateLayout();
    }
    
    private void OnEnable()
    {
        if (layoutNeedsUpdate)
        {
            Canvas.ForceUpdateCanvases();
            UpdateLayout();
            layoutNeedsUpdate = false;
        }
    }

    private void UpdateLayout()
    {
        // Calculer la largeur totale à utiliser en prenant en compte la haute résolution
        var totalColumns = highResolutionEnabled ? cellPerColumn * 2 : cellPerColumn;

        // Update L'espace entre les cellules dans layoutgroup
        gridLayoutGroup.spacing = spaceBetweenCells;
        
        // Retirer l'espace total entre les cellules
        float totalContainerWidth = GetComponent<RectTransform>().rect.width;
        var totalSpacing = (totalColumns - 1) * spaceBetweenCells.x;

        // Espace sans les cellules
        var availableWidth = totalContainerWidth - totalSpacing;

        // Calculer la largeur de chaque cellule
        var cellWidth = availableWidth / totalColumns;
        
        gridLayoutGroup.cellSize = new Vector2(cellWidth, gridLayoutGroup.cellSize.y); // Mettre à jour la largeur des cellules
    }

    private void OnGamesPerRowChanged(object value)
    {
        cellPerColumn = (int)value;
        layoutNeedsUpdate = true;
    }

    private void OnHighResolutionEnabledChanged(object value)
    {
        highResolutionEnabled = (bool)value;
        layoutNeedsUpdate = true;
    }
}
