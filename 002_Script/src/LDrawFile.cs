using System.Collections.Generic;

/// <summary>
/// An opened model file: its models (the main one and its sub-models) and the active one.
/// </summary>
public class LDrawFile
{
}
