/// <summary>
/// A callback with no arguments and no result, for events such as a palette database change.
/// </summary>
public delegate void VoidDelegate();
