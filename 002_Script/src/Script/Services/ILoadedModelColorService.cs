/*
 * Exposes CurrentColors, the loaded model's colors, as a list of ints.
 */
using System.Collections.Generic;

namespace Script.Services
{
    public interface ILoadedModelColorService
    {
        List<int> CurrentColors { get;}
    }
}
