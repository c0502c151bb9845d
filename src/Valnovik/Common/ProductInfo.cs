namespace Valnovik.Common;

/// <summary>
/// Who a Valnovik product is: its name, its title, its short id, its version, and the variant
/// (empty for the main product).
/// </summary>
public sealed record ProductInfo(string Name, string Title, string Id, string Version, string Variant)
{
    /// <summary>The id Windows groups the product's windows by; variants get their own.</summary>
    public string AppUserModelId => Variant.Length == 0 ? $"Valnovik.{Name}" : $"Valnovik.{Name}.{Variant}";
}
