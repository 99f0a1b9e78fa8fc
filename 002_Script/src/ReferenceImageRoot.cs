/*
 * Keeps one empty child object for each reference image of the open file, placed at the image's
 * position, rotation and scale. Loading only adds images that have no object yet. Clearing
 * destroys every child and empties the map, so the next load rebuilds them all.
 */
using System.Collections.Generic;
using Script.Services;
using UnityEngine;
using Zenject;

/// <summary>
/// Holds one scene object for each reference image of the open file.
/// </summary>
public class ReferenceImageRoot : MonoBehaviour
{
    [Inject(Optional = true)]
    private IReferenceImageService _referenceImageService;

    private readonly Dictionary<ReferenceImage, GameObject> _imageObjects = new Dictionary<ReferenceImage, GameObject>();

    public void ClearAllReferenceImages()
    {
        foreach (var imageObject in _imageObjects.Values)
        {
            Destroy(imageObject);
        }
        _imageObjects.Clear();
    }

    public void LoadReferenceImagesFromOpenFile()
    {
        // With no injected service, nothing is loaded and existing objects stay.
        if (_referenceImageService == null)
            return;

        foreach (var image in _referenceImageService.GetLoadedFileReferenceImages())
        {
            // An image that is already mapped keeps its object, so loading twice neither
            // duplicates nor moves it.
            if (_imageObjects.ContainsKey(image))
                continue;
            var imageObject = new GameObject("ReferenceImage");
            imageObject.transform.SetParent(transform, false);
            imageObject.transform.SetLocalPositionAndRotation(image.Position, image.Rotation);
            imageObject.transform.localScale = image.Scale;
            _imageObjects[image] = imageObject;
        }
    }
}
