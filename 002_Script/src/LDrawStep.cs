using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Script.LDrawFiles;

/// <summary>
/// One building step of a model: the primitives placed in it.
/// </summary>
public class LDrawStep
{
}
