namespace MissingMarble;

/// <summary>
/// Where the pieces appear in the hammer menu. Vanilla maps them into native categories;
/// Dedicated keeps them in one Missing Marble category.
/// </summary>
internal enum HammerCategoryMode
{
    Vanilla,
    Dedicated
}
