namespace CydaRia.Base.Descriptions
{
    /// <summary>
    /// What an attribute of a description block stands for.
    /// </summary>
    public enum AttributeRole
    {
        /// <summary>Nothing the plug-in fills in.</summary>
        None,
        Name,
        State,
        Length,
        Area,
        /// <summary>The area per running metre.</summary>
        AreaRunMeter,
    }
}
