/*
 * Holds one shared, read-only PropertyChangedEventArgs per property name, which change
 * notifications can pass instead of building new args on each raise.
 */
using System.ComponentModel;

internal static class PropertyChangeArgs
{
    /// <summary>
    /// Each string must match its property's name exactly, because listeners compare PropertyName
    /// against the property they watch.
    /// </summary>
    internal static readonly PropertyChangedEventArgs CSharpPath_Accessory = new PropertyChangedEventArgs("CSharpPath_Accessory");
    internal static readonly PropertyChangedEventArgs CSharpPath_Weighter = new PropertyChangedEventArgs("CSharpPath_Weighter");
    internal static readonly PropertyChangedEventArgs GenWeighterC = new PropertyChangedEventArgs("GenWeighterC");
    internal static readonly PropertyChangedEventArgs GenWS = new PropertyChangedEventArgs("GenWS");
    internal static readonly PropertyChangedEventArgs Progress = new PropertyChangedEventArgs("Progress");
    internal static readonly PropertyChangedEventArgs XlsxFile = new PropertyChangedEventArgs("XlsxFile");
}
