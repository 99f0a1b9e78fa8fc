/*
 * Holds instruction images keyed by an id string and uses MD5 hashes to spot duplicate bytes.
 * AddImageData returns the id of an equal image that is already stored. It compares lengths first
 * and hashes only when the lengths match. Otherwise it builds a new id from the stored count and
 * from the format that System.Drawing detects. Hashes live in a second dictionary that can lag
 * behind the data dictionary, and GetImageHash fills them on demand. ReBuildDic clears both
 * dictionaries and registers every image of an instruction again, writing the resulting ids back
 * onto its content items, its custom page backgrounds and the style background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using Script.InstructionMaker.DataV2;

namespace Script.InstructionMaker
{
        public class InsImageResourceCollection : IInstructionImageResourceCollection
        {
                public Dictionary<string, byte[]> ImageIdToDataDic => _imageIdToDataDic;

                /// <summary>
                /// One MD5 instance is shared by every hash computed in this collection.
                /// </summary>
                private readonly MD5 _md5 = MD5.Create();

                private readonly Dictionary<string, byte[]> _imageIdToDataDic = new();
                /// <summary>
                /// Hashes by id. An id can be absent here when AddImageData stored data without
                /// hashing it, so reads go through GetImageHash.
                /// </summary>
                private readonly Dictionary<string, byte[]> _imageIdToHashDic = new();

                public void Clear()
                {
                        _imageIdToDataDic.Clear();
                        _imageIdToHashDic.Clear();
                }

                public void AddImageDataWithId(string imageId, byte[] imageData)
                {
                        // An existing id keeps its first data, and later bytes offered under the
                        // same id are ignored.
                        if (_imageIdToDataDic.ContainsKey(imageId))
                                return;

                        var imageHash = _md5.ComputeHash(imageData);

                        _imageIdToDataDic.Add(imageId, imageData);
                        _imageIdToHashDic.Add(imageId, imageHash);
                }

                public string AddImageData(byte[] imageData)
                {
                        byte[] imageHash = null;

                        // Linear scan over the stored images. The length check skips most of them,
                        // and the incoming hash is computed only once, on the first candidate
                        // whose length matches.
                        foreach (var (key, value) in _imageIdToDataDic)
                        {
                                if (value.Length != imageData.Length)
                                        continue;

                                imageHash ??= _md5.ComputeHash(imageData);

                                // Matching MD5 hashes are treated as identical content, so the
                                // existing id is returned and nothing is added.
                                if (AreImageHashesSame(imageHash, GetImageHash(key)))
                                        return key;
                        }

                        string fileExtension;

                        try
                        {
                                using var ms = new MemoryStream(imageData);
                                using var image = Image.FromStream(ms);
                                // The detected format name, lowercased, becomes the file
                                // extension. Bytes that System.Drawing cannot read fall back to
                                // png.
                                var type = (new ImageFormatConverter().ConvertToString(image.RawFormat)).ToLower();
                                fileExtension = type;
                        }
                        catch
                        {
                                fileExtension = "png";
                        }

                        // Numbering starts at 1. With two images stored, the next PNG gets the id
                        // ImageResource/3.png.
                        var imageId = $"ImageResource/{_imageIdToDataDic.Count + 1}.{fileExtension}";

                        _imageIdToDataDic.Add(imageId, imageData);

                        // The hash is stored only if it was computed. When no image of equal
                        // length existed, it stays absent until GetImageHash needs it.
                        if (imageHash != null)
                                _imageIdToHashDic.Add(imageId, imageHash);

                        return imageId;
                }

                /// <summary>
                /// Returns the cached hash, or computes and caches it. Throws for an id that has no
                /// data.
                /// </summary>
                private byte[] GetImageHash(string imageId)
                {
                        if (!_imageIdToDataDic.TryGetValue(imageId, out var data))
                                throw new Exception($"ImageId {imageId} is not in the image resource dictionary.");

                        if (!_imageIdToHashDic.TryGetValue(imageId, out var hash))
                        {
                                hash = _md5.ComputeHash(data);
                                _imageIdToHashDic.Add(imageId, hash);
                        }
                        return hash;
                }
                public bool TryGetImageData(string imageId, out byte[] imageData) => _imageIdToDataDic.TryGetValue(imageId, out imageData);

                /// <summary>
                /// Compares the hashes byte by byte over the first array's length. Both arrays are
                /// 16-byte MD5 results.
                /// </summary>
                private bool AreImageHashesSame(byte[] image1Hash, byte[] image2Hash)
                {
                        for (var i = 0; i < image1Hash.Length; i++)
                        {
                                if (image1Hash[i] != image2Hash[i])
                                        return false;
                        }

                        return true;
                }

                /// <summary>
                /// Rebuilds from scratch, so ids are renumbered from 1 in the order content items,
                /// page backgrounds, style background. Identical images collapse to one id. A
                /// content item without cached bytes is logged and keeps its old id.
                /// </summary>
                public void ReBuildDic(Ins_InsData ins_data)
                {
                        Clear();

                        foreach (var item in ins_data.ContentItemCollectionData.AllContentItems)
                        {
                                if (item is not Ins_ImageItemData imageItemData)
                                        continue;

                                if (imageItemData.CachedImageData == null)
                                {
                                        UnityEngine.Debug.LogException(new Exception($"Image data is null for id {imageItemData.ImageId}."));
                                        continue;
                                }

                                imageItemData.ImageId = AddImageData(imageItemData.CachedImageData);
                        }

                        foreach (var pageData in ins_data.PageDataList)
                        {
                                // Pages that follow the global style are skipped, so their own
                                // background bytes are not registered.
                                if (pageData.IsUseGlobalStyle)
                                        continue;

                                if (pageData.PageBgImageData == null)
                                        continue;

                                pageData.PageBgImageId = AddImageData(pageData.PageBgImageData);
                        }

                        if (ins_data.StyleData.PageBgImageData != null)
                                ins_data.StyleData.PageBgImageId = AddImageData(ins_data.StyleData.PageBgImageData);
                }
        }
}
