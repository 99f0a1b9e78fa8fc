/*
 * Converts single bricks between LDraw parts and LXFML bricks and parts, translating part IDs,
 * colors, decorations and transforms in both directions. The OfficialBricksPalette flag picks the
 * ID scheme. When it is set, IDs are rewritten between plain design numbers and the padded VX….dat
 * form, and no mapping transform is applied. When it is clear, the mapping service supplies the
 * IDs and a mapping matrix for each part. Import runs LxfmlBrickToLDraw → LxfmlPartToLDraw →
 * LxfmlPartToLDrawMatrix → GetLDrawTransformFromLxfmlTransform; export runs LDrawPartToLxfmlBrick
 * → LDrawPartToLxfmlPart → GetLxfmlTransformFromLDrawTransform.
 */
using System.Collections.Generic;
using System.Linq;
using PartnerTools.LxfmlReader.Runtime.DataModels;
using PartnerTools.LxfmlReader.Runtime.Utils;
using Script.FeatureManagement;
using Studio.Application.Services;
using Studio.DataModel.Info;
using UnityEngine;

namespace PartnerTool.LxfmlSupport
{
    /// <summary>
    /// There are two fundamental differences between LDraw and LXFML modelling that must be taken in to account when exporting.
    ///
    /// <list type="number">
    /// <item><term>Unit size</term><see cref="LDrawScale"/></item>
    /// <item><term>Translation vectors</term><see cref="TransformMatrix"/></item>
    /// </list>
    ///
    /// In LDraw each 'stud' or 'nub' is 20 units apart, in LXFML they are 0.8 units apart.
    /// In LDraw the position and quaternions of the model file orientate the model file so that the whole model
    ///     itself can move. i.e along with the part translation.
    ///     In LXFML the orientation of the model file is not translatable. You simply have two translation vectors modifying the part local to the file.
    /// </summary>
    public class LDrawPartLxfmlConversionService : ILDrawPartLxfmlConversionService
    {
        /// <summary>
        /// Multiplies LXFML positions on import, and export multiplies by its reciprocal 0.04.
        /// Example: 0.8 × 25 = 20, one stud spacing in each system.
        /// </summary>
        private const float LDrawScale = 25f;

        /// <summary>
        /// Consulted only while OfficialBricksPalette is off, except for export decorations, which
        /// are always looked up here.
        /// </summary>
        private readonly ICommunityLDrawMappingService _ldrawMappingService;
        /// <summary>
        /// Maps colors both ways: LDD material IDs to LDraw color codes on import, and LDraw codes
        /// to a studio color carrying the LDD code on export.
        /// </summary>
        private readonly IColorLibrary _colorLibrary;
        private readonly IFeatureFlags _featureFlags;

        public LDrawPartLxfmlConversionService(
            ICommunityLDrawMappingService ldrawMappingService,
            IColorLibrary colorLibrary,
            IFeatureFlags featureFlags)
        {
            _ldrawMappingService = ldrawMappingService;
            _colorLibrary = colorLibrary;
            _featureFlags = featureFlags;
        }

        /// <summary>
        /// Converts every part and keeps the non-null ones, which drops parts whose ID has no
        /// mapping. If no part converts, it logs an error and returns null. If more than one
        /// converts, it logs an error and returns only the first.
        /// </summary>
        public LDrawPart LxfmlBrickToLDraw(LxfmlBrick lxfmlBrick)
        {
            var parts = new List<LDrawPart>();
            foreach (var part in lxfmlBrick.Parts)
            {
                var ldrawPart = LxfmlPartToLDraw(part);
                if (ldrawPart != null)
                {
                    parts.Add(ldrawPart);
                }
            }

            if (parts.Count == 0)
            {
                Debug.LogError($"Could not convert {lxfmlBrick.DesignId}. Returning null.");
                return null;
            }

            if (parts.Count > 1)
            {
                Debug.LogError(
                    $"Trying to import {lxfmlBrick.DesignId}. This is a multi-part brick. Multi-part bricks are not currently supported. Returning the first part only.");
            }

            return parts[0];
        }

        public LDrawPart LxfmlPartToLDraw(LxfmlPart lxfmlPart)
        {
            string decorationString = null;
            // Only the first decoration counts. Its image ID is cut at the first ';' and joined to
            // the surface name with ':', so image "a;b" on surface "s" gives the key "a:s" that
            // the mapping service receives.
            if (lxfmlPart.Decorations?.Count > 0)
            {
                string imageId = lxfmlPart.Decorations[0].imageId.Split(';')[0];
                string surfaceName = lxfmlPart.Decorations[0].surfaceName;
                decorationString = imageId + ":" + surfaceName;
            }

            // A part with no materials uses color ID 0, which still goes through the color lookup.
            int colorId = lxfmlPart.Materials?.Count > 0
                ? lxfmlPart.Materials[0].ColorId
                : 0;
            int colorCode = _colorLibrary.GetLDrawColorCodeFromLDDId(colorId);
            // -1 means no LDraw color exists for this ID. It is only logged, and the part is still
            // created with color code -1.
            if (colorCode == -1)
            {
                Debug.Log("No mapping Info. for material ID: " + colorId);
            }

            string lxfmlId = LxfmlIdToVXStyle(lxfmlPart.PartDesignId);
            // With the flag off, the VX-style ID is thrown away and the mapping service's answer,
            // which is also given the decoration key, replaces it.
            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette) == false)
            {
                lxfmlId = _ldrawMappingService.LxfmlToLDrawId(
                    lxfmlPart.PartDesignId,
                    decorationString);
            }

            // Only the mapping service can produce null here, because the VX-style ID is always a
            // string. A null ID makes this part be skipped, and LxfmlBrickToLDraw filters it out.
            if (lxfmlId == null)
            {
                return null;
            }

            var transform = LxfmlPartToLDrawMatrix(lxfmlPart);

            // Mirrors the Z axis. Conjugating the rotation by diag(1, 1, -1) negates exactly the
            // entries with one z index (m02, m12, m20, m21) and the z translation, and leaves m22
            // alone. Only the rotation block and position are copied, and the bottom row is reset
            // to 0, 0, 0, 1. Example: an LXFML z of 0.4 becomes -10 in
            // GetLDrawTransformFromLxfmlTransform and 10 here.
            var unityTransform = new Matrix4x4()
            {
                // Position
                m03 = transform.position.x,
                m13 = transform.position.y,
                m23 = -transform.position.z,
                // Rotation
                m00 = transform.quaternion.m00,
                m11 = transform.quaternion.m11,
                m22 = transform.quaternion.m22,
                m01 = transform.quaternion.m01,
                m02 = -transform.quaternion.m02,
                m10 = transform.quaternion.m10,
                m12 = -transform.quaternion.m12,
                m20 = -transform.quaternion.m20,
                m21 = -transform.quaternion.m21,
                m30 = 0,
                m31 = 0,
                m32 = 0,
                m33 = 1
            };
            var ldrawPart = new LDrawPart(lxfmlId)
            {
                TransformMatrix = unityTransform,
                ColorCode = colorCode
            };

            return ldrawPart;
        }

        /// <summary>
        /// Submodels throw here as they do in LDrawPartToLxfmlPart, but assemblies and flexible
        /// bricks return null with a warning. The assembly check must come before the part
        /// conversion, because LDrawPartToLxfmlPart throws on assemblies.
        /// </summary>
        public LxfmlBrick LDrawPartToLxfmlBrick(LDrawPart lDrawPart, Matrix4x4 worldOffset = default)
        {
            if (lDrawPart.Model.isSubModel)
            {
                throw new System.ArgumentException("LDrawPart is a submodel. Cannot convert to LXFML brick");
            }

            // Model is an assembly not a part.
            if (lDrawPart.Model.IsAssembly)
            {
                Debug.LogWarning("Assembly bricks unsupported at the moment");
                return null;
            }

            // Exclude flexible bricks
            if (lDrawPart.Model.IsFlexibleBrick)
            {
                Debug.LogWarning("flexible bricks unsupported at the moment");
                return null;
            }

            // If the LDrawPart has an original filename, use that to find the LDrawMapping otherwise look using the LDraw ID.
            // This is because we can change the PartName on export
            var ldrawId = lDrawPart.PartName;
            if (!string.IsNullOrEmpty(lDrawPart.Model.OriginalFilename))
            {
                ldrawId = lDrawPart.Model.OriginalFilename;
            }

            // A null part means its ID had no mapping, so no brick is produced.
            var part = LDrawPartToLxfmlPart(lDrawPart, worldOffset);
            if (part == null)
            {
                return null;
            }

            // Repeats the ID resolution used for the part, so DesignId and DesignIdFull are
            // derived the same way. VXStyleToLxfmlId runs even when the flag is off, and its
            // result is then replaced.
            string lxfmlId = VXStyleToLxfmlId(ldrawId);
            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette) == false)
            {
                lxfmlId = _ldrawMappingService.LDrawIdToLxfml(ldrawId);
            }

            var lxfmlBrick = new LxfmlBrick()
            {
                DesignId = lxfmlId,
                DesignIdFull = lxfmlId,
                Uuid = System.Guid.NewGuid(),
                Parts = new List<LxfmlPart>()
                {
                    part
                },
            };

            return lxfmlBrick;
        }

        public LxfmlPart LDrawPartToLxfmlPart(LDrawPart lDrawPart, Matrix4x4 worldOffset = default)
        {
            // Submodels and assemblies throw rather than return null; flexible bricks are not
            // rejected here.
            if (lDrawPart.Model.isSubModel)
            {
                throw new System.ArgumentException("LDrawPart is a submodel. Cannot convert to LXFML part.");
            }

            // Model is an assembly not a part.
            if (lDrawPart.Model.IsAssembly)
            {
                throw new System.ArgumentException(
                    $"LDrawPart is an assembly. Cannot convert to LXFML part, please use LDrawPartToLxfmlBrick.");
            }

            // If the LDrawPart has an original filename, use that to find the LDrawMapping otherwise look using the LDraw ID.
            // This is because we can change the PartName on export
            var ldrawId = lDrawPart.PartName;
            if (!string.IsNullOrEmpty(lDrawPart.Model.OriginalFilename))
            {
                ldrawId = lDrawPart.Model.OriginalFilename;
            }

            string lxfmlId = VXStyleToLxfmlId(ldrawId);
            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette) == false)
            {
                lxfmlId = _ldrawMappingService.LDrawIdToLxfml(ldrawId);
            }

            // No mapping
            if (lxfmlId == null)
            {
                return null;
            }

            var material = new LxfmlMaterial()
            {
                ColorId = _colorLibrary.GetStudioColorForLDrawCode(lDrawPart.ColorCode).LDDColorCode
            };

            LxfmlDecoration decoration = null;
            // This lookup runs whatever the OfficialBricksPalette flag says. The result is split
            // on ':' into image ID and surface name, the same key shape that import builds.
            var decorationString = _ldrawMappingService.GetLxfmlDecoration(ldrawId); // imageId:surfaceName
            if (decorationString != null)
            {
                decoration = new LxfmlDecoration()
                {
                    imageId = decorationString.Split(':')[0],
                    surfaceName = decorationString.Split(':')[1]
                };
            }

            // Stays identity while the flag is on, so the final multiplication in
            // GetLxfmlTransformFromLDrawTransform changes nothing.
            Matrix4x4 ldrawMapping = Matrix4x4.identity;

            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette) == false)
            {
                ldrawMapping = _ldrawMappingService.GetLDrawToLxfmlTransformation(lxfmlId);
            }

            // default(Matrix4x4) is the all-zero matrix, not identity. Without this substitution,
            // an omitted offset would zero the whole transform.
            var matrix = worldOffset == default
                ? Matrix4x4.identity
                : worldOffset;
            // The offset multiplies on the left, so the part's own transform applies first and the
            // offset then moves the result. The bone's position and rotation are both read from
            // converting this one matrix.
            matrix *= lDrawPart.TransformMatrix;

            // Bones
            var bone = new LxfmlBone()
            {
                Position = GetLxfmlTransformFromLDrawTransform(matrix, ldrawMapping).GetPosition(),
                Rotation = GetLxfmlTransformFromLDrawTransform(matrix, ldrawMapping).rotation,
                Uuid = System.Guid.NewGuid()
            };

            // Part list
            var part = new LxfmlPart()
            {
                PartDesignId = lxfmlId,
                Uuid = System.Guid.NewGuid(),
                Materials = new List<LxfmlMaterial>()
                {
                    material,
                },
                Decorations = decoration == null
                    ? null
                    : new List<LxfmlDecoration>()
                    {
                        decoration,
                    },
                Bones = new List<LxfmlBone>()
                {
                    bone
                },
                PartType = PartType.Normal
            };

            // The part always has one material and one bone. It has one decoration only when a
            // decoration mapping exists; otherwise Decorations is null, which the import side's
            // null-conditional check accepts.
            return part;
        }

        /// <summary>
        /// Reads only the first bone, and an empty Bones list makes First() throw
        /// InvalidOperationException. The tuple's position repeats the matrix translation, and the
        /// caller takes rotation entries from the matrix.
        /// </summary>
        private (Vector3 position, Matrix4x4 quaternion) LxfmlPartToLDrawMatrix(LxfmlPart lxfmlPart)
        {
            var transformation = lxfmlPart.Bones.First().Transformation;

            // Forces the homogeneous corner to 1, so the matrix is affine before it is inverted,
            // multiplied and decomposed.
            transformation.m33 = 1.0f;

            Matrix4x4 ldrawMapping = transformation;
            // When the flag is on, this value is never read, because
            // GetLDrawTransformFromLxfmlTransform skips the mapping in that case.
            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette) == false)
            {
                ldrawMapping = _ldrawMappingService.GetLDrawToLxfmlTransformation(lxfmlPart.PartDesignId);
            }

            var ldrawTransformation = GetLDrawTransformFromLxfmlTransform(transformation, ldrawMapping);

            var returnTuple = (ldrawTransformation.GetPosition(), ldrawTransformation);

            return returnTuple;
        }

        // Converting from LxfmlTransf matrix to LDrawTransf matrix
        private Matrix4x4 GetLDrawTransformFromLxfmlTransform(Matrix4x4 transform, Matrix4x4 ldrawMapping)
        {
            if (_featureFlags.GetFlag(OptionalFeature.OfficialBricksPalette) == false)
            {
                transform *= ldrawMapping.inverse;
            }

            Vector3 position = transform.GetPosition();
            // Example: LXFML (0.8, 0.96, 0.4) becomes (20, -24, -10); y and z change sign along
            // with the ×25 scale.
            position = new Vector3(position.x * LDrawScale, position.y * -LDrawScale, position.z * -LDrawScale);
            Quaternion rotation = transform.rotation;
            // Negating the y and z Euler angles matches the flipped y and z axes. The result is
            // rebuilt with unit scale, so any scale in the source is dropped.
            rotation = Quaternion.Euler(rotation.eulerAngles.x, -rotation.eulerAngles.y, -rotation.eulerAngles.z);
            var ldrawTransform = Matrix4x4.TRS(position, rotation, Vector3.one);

            return ldrawTransform;
        }

        // Convert from LdrawTransf -> LxfmlTransf
        // Y axis: + = Down
        // X axis: L+R = -
        // Z axis: + = Back
        // One LXFML unit is 25 LDraw units
        // i.e. LxfmlPart.Position * 25 = LDrawPart.Position
        private Matrix4x4 GetLxfmlTransformFromLDrawTransform(Matrix4x4 transform, Matrix4x4 ldrawMapping)
        {
            // Unity's Matrix4x4 constructor takes columns, so this transposes the rotation block,
            // which for a rotation is its inverse. It also negates the entries with one z index, a
            // Z mirror.
            var inverseTransform = new Matrix4x4(
                new Vector4(transform.m00, transform.m01, -transform.m02, 0),
                new Vector4(transform.m10, transform.m11, -transform.m12, 0),
                new Vector4(-transform.m20, -transform.m21, transform.m22, 0),
                new Vector4(0, 0, 0, 1));

            var inverseRot = inverseTransform.rotation;
            inverseRot.x *= -1;

            // Positions are scaled by 0.04; y changes sign, while the two negations on z cancel.
            // Example: LDraw (20, -24, 10) becomes (0.8, 0.96, 0.4), reversing the import trace.
            // The Vector4 converts to the Vector3 that TRS takes, dropping w, and the mapping
            // multiplies last.
            var returnValue = Matrix4x4.TRS(
                    new Vector4(transform.m03 * 0.04f, transform.m13 * -0.04f, -transform.m23 * -0.04f, 1),
                    inverseRot,
                    Vector3.one) *
                              ldrawMapping;

            return returnValue;
        }

        // 3626 -> VX0003626.dat
        private string LxfmlIdToVXStyle(string lxfmlId)
        {
            // IDs of seven or more characters are not padded, so "12345678" becomes
            // "VX12345678.dat".
            return "VX" + lxfmlId.PadLeft(7, '0') + ".dat";
        }

        // VX0003626.dat -> 3626
        private string VXStyleToLxfmlId(string vx)
        {
            // Removes the two-character prefix and the four-character suffix by position alone. An
            // input shorter than six characters makes Substring throw.
            return vx.Substring(2, vx.Length - 6).TrimStart('0');
        }
    }
}
