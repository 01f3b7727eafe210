namespace BRITEZA.DBY.AddIns.Properties
{
    /// <summary>The add-in's resources; the chart uses none.</summary>
    internal static class Resources
    {
    }
}
