using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Серверная версия для ResourceItem
/// </summary>
[System.Serializable]
public class ResourceResource : PricableResource {
    /// <summary>
    /// Есть ли рецепт ресурса или нет
    /// </summary>
    public bool isBasic;
    
    /// <summary>
    /// Итоговая цена
    /// </summary>
    public CurrencyAmount calculatedPrice;
    
    /// <summary>
    /// Сколько дает опыта
    /// </summary>
    public long exp;
    
    /// <summary>
    /// Уровень, с которого игрок может сделать этот ресурс
    /// </summary>
    public int calculatedLevel;
    
    /// <summary>
    /// Рецепт ресурса
    /// </summary>
    public ResourceItem.Recipe resourceRecipe;

    /// <summary>
    /// base(res) fills the shared fields first. Price, level, experience and recipe are read from
    /// the item only here, at construction.
    /// </summary>
    public ResourceResource(ResourceItem res) : base(res) {
        isBasic = res.IsBasic;
        resourceRecipe = res.ResourceRecipe;
        calculatedPrice = res.CalculatedPrice;
        calculatedLevel = res.CalculatedLevel;
        exp = res.Exp;
    }
}
