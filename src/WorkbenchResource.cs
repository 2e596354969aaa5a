using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Серверная версия для workbench items
/// </summary>
public class WorkbenchResource : PlaceableResource {
    /// <summary>
    /// Максимальная вместимость золота
    /// </summary>
    public int goldCapacity;

    /// <summary>
    /// Скорость изготовления единицы золота
    /// </summary>
    public float goldProduceSpeed;

    /// <summary>
    /// Какие ресурсы производит
    /// </summary>
    public List<ResourceItem> production;

    [JsonConstructor]
    public WorkbenchResource(int goldCapacity, float goldProduceSpeed, List<string> production, int level, CurrencyAmount price, string guid) {
        this.goldCapacity = goldCapacity;
        this.goldProduceSpeed = goldProduceSpeed;
        this.production = new List<ResourceItem>();
        foreach (var productionString in production) {
            var ri = UniformItemDatabase.GetResource(productionString);
            if (ri != null) {
                this.production.Add(ri);
            }
        }
        // Set directly because this constructor takes no item to pass to a base constructor.
        this.level = level;
        this.price = price;
        this.guid = guid;
    }

    public WorkbenchResource(WorkbenchItem res) : base(res) {
        goldCapacity = res.GoldCapacity;
        goldProduceSpeed = res.GoldProduceSpeed;
        production = res.Production;
    }

    /// <summary>
    /// Получить Guid скрипта
    /// </summary>
    /// <returns></returns>
    public static string GetMetaGuid() {
        // Constant value. Changing it makes it differ from any guid already stored for this
        // script.
        return "39a1e8afe8124d24a2f576ec77fc6961";
    }
}
