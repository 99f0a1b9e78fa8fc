// Stand-in for Zenject: [Inject] and [InjectOptional] markers for constructors, fields, properties, methods and parameters.
using System;

namespace Zenject
{
    /// <summary>
    /// Only Optional lives here, while Zenject's base attribute also carries Id and Source.
    /// </summary>
    public abstract class InjectAttributeBase : Attribute
    {
        public bool Optional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter
        | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectAttribute : InjectAttributeBase
    {
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public class InjectOptionalAttribute : InjectAttributeBase
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }
}
