using System;

namespace GuavaData
{
    /// <summary>
    /// The tree of the application's entities and attributes.
    /// </summary>
    public class GTree
    {
    }
}
