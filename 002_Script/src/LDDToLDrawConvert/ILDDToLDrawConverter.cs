using System;
using System.Threading;
using Studio.DataModel.Info;

namespace LDDToLDrawConvert
{
    /// <summary>
    /// Turns an LDD model file into LDraw text.
    /// </summary>
    public interface ILDDToLDrawConverter
    {
        string ConvertLxfToLdr(string filePath, CancellationToken cancellationToken, IProgress<BasicProgressData> progressUpdate = null);
    }
}
