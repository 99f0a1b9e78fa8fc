/*
 * Declares an empty MonoBehaviour with no fields, methods or behavior.
 */
using UnityEngine;

public class BrickInfo_BrickImage : MonoBehaviour {
}
