namespace Goth
{
    /// <summary>
    /// How GameObjectExtension.FindChildByName matches a child's name against the name sought.
    /// </summary>
    public enum StringComparator
    {
        /// <summary>The child's name contains the name sought ("Hub" matches "HubBone").</summary>
        Contains,
        /// <summary>The child's name is exactly the name sought, case included.</summary>
        Identical,
    }
}
