/*
 * View contract for one featured item, whose data is a value struct compared field by field.
 */
using System;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A featured item: its image or video and the text of its button.
    /// </summary>
    public interface IFeaturedItemViewComponent : IModelItemViewComponent<IFeaturedItemViewComponent.InitializationData>
    {
        /// <summary>
        /// Equality covers all three fields, so a change to the name, the texture or the button
        /// text makes the new data unequal to the old. Thumbnail is compared as an object, not by
        /// its pixels.
        /// </summary>
        public struct InitializationData : IEquatable<InitializationData>, IModelItemViewComponent<IFeaturedItemViewComponent.InitializationData>.IData
        {
            public string Name { get; set; }
            public Texture Thumbnail { get; set; }
            public string ButtonText { get; set; }

            public bool Equals(InitializationData other)
            {
                return Equals(Name, other.Name) && Equals(Thumbnail, other.Thumbnail) && Equals(ButtonText, other.ButtonText);
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                // The hash uses the same three fields as Equals, so values that are equal always
                // hash alike.
                return HashCode.Combine(Name, Thumbnail, ButtonText);
            }
        }
    }
}
