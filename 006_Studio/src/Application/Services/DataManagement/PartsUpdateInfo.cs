using Script.Patcher;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// One new-parts update of a history list: its version number and update mode. Equal when the
    /// version numbers are equal.
    /// </summary>
    public class PartsUpdateInfo
    {
        public int VersionNo { get; set; }

        public UpdateModeT Mode { get; set; }

        public override bool Equals(object obj)
        {
            return obj is PartsUpdateInfo other && other.VersionNo == VersionNo;
        }

        public override int GetHashCode()
        {
            return VersionNo;
        }
    }
}
