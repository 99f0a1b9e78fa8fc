/*
 * Activity record for one brick replacement, holding the brick names before and after and the
 * replacement method, all set by the constructor.
 */
namespace Script.ActivityTracking.Replace
{
    public class ReplaceBrickDetail : ActivityData
    {
        public string FromBrickName { get; set; }

        public string ToBrickName { get; set; }

        public string ReplacementMethod { get; set; }

        public ReplaceBrickDetail(string fromBrickName, string toBrickName, string replacementMethod)
        {
            FromBrickName = fromBrickName;
            ToBrickName = toBrickName;
            ReplacementMethod = replacementMethod;
        }
    }
}
