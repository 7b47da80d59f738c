namespace ElleLia.VF.Combat.Logic
{
    /// <summary>
    /// Declaration order matters, because the layer choice compares sizes with &lt;= Medium.
    /// </summary>
    public enum ProjectileSize
    {
        None,
        Small,
        Medium,
        Large
    }
}
